/*
 * Signature placement choice; Bottom is the default value 0, and Top is 1.
 */
namespace PrivaLio.TamperProof
{
    public enum SignaturePlace
    {
        Bottom,
        Top
    }
}
