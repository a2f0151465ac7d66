/*
 * Bit flags for directory account control values; members can be combined with bitwise OR.
 */
namespace Ellavan.IUT.Library
{
    public enum ADObjectFlags  // change AD-object flags
    {
        UF_ACCOUNTDISABLE = 0x0002,
        UF_DONT_EXPIRE_PASSWD = 0x00010000,
    }
}
