/*
 * Defines attribute type codes, where the low byte holds a base type and the 0x0100 bit marks a
 * multi-value variant, plus depth limits for tree operations.
 */
namespace Ellavan.AuditCore
{
    public enum AttributeType : ushort
    {
        atEmpty = 0,
        atString8,
        atString16,
        atInt32,
        atUInt32,
        atInt64,
        atUInt64,
        atBool,
        atBlob = 12,
        atUuid,

        // Bits
        atFlagMultiValue = 0x0100,

        // Multi-value types
        atMVString8 = atString8 | atFlagMultiValue,
        /// <summary>
        /// Counts on from 0x0101, so this is 0x0102, i.e. atString16 with the flag bit.
        /// </summary>
        atMVString16,
        atMVInt32,
        atMVUInt32,
        atMVInt64,
        atMVUInt64,
        atMVBool,
        atMVUuid = atUuid | atFlagMultiValue,

        atMaskBaseType  = 0x00FF,
        atMaskFlags     = 0xFF00,
    }

    public static class DepthValue
    {
        public const uint NoChildren = 0;
        public const uint WithDirectChildren = 1;
        public const uint AllSubtree = uint.MaxValue >> 1;

    }
}
