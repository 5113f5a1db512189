namespace AlvoTro.Utility
{
}
