/*
 * Lists the Pia choices; None has value zero, the enum's default.
 */
namespace Setup.Core.InstallActions
{
    public enum Pia
    {
        None,
        Pia2007,
        Pia2010,
        Pia2013
    }
}
