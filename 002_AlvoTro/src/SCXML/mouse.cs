/*
 * Mouse device type; only a parameterless constructor is declared here.
 */
namespace AlvoTro.SCXML;

public class mouse : Device
{
    public mouse()
    {
    }
}
