namespace AlvoTro.Device
{
}
