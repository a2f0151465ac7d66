/*
 * Keeps one 64-bit value enciphered in a static TeaCipher and hands it out through ReadKey, which
 * StringTable.GetString folds into its decoding key. The constructor enciphers the value with 32
 * XTEA-style rounds and Decrypt runs them backwards. Both first require that the calling assembly
 * is this one and that the stack frame three levels above the frame check belongs to a type in
 * this assembly; otherwise Encrypt stores nothing and Decrypt returns a fixed constant. The nested
 * Stage classes combine one another's metadata tokens through IntMixer into integers.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;

internal static class CallerVerifier
{
    private static TeaCipher cipher = new TeaCipher();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool
    CallingFromAssembly()
    {
        // Adds one stack frame between the cipher method and the frame check; NoInlining here and
        // on the check keeps that frame, which the fixed depth of 3 relies on.
        if (!CallingFromCurrentAssembly()) { return false; }
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool
    CallingFromCurrentAssembly()
    {
        StackTrace st = new StackTrace();
        // Frame 0 is this method, 1 is CallingFromAssembly, 2 is the cipher method and 3 is its
        // caller: ReadKey for Decrypt, the TeaCipher constructor for Encrypt.
        StackFrame sf = st.GetFrame(3);
        MethodBase mb = sf == null ? null : sf.GetMethod();
        Type dt = mb == null ? null : mb.DeclaringType;
        if (dt == typeof(RuntimeMethodHandle)) { return false; }
        if (dt == null) { return false; }

        if (dt.Assembly != typeof(CallerVerifier).Assembly) { return false; }
        return true;
    }

    /// <summary>
    /// The 64-bit value the cipher holds; this frame is the one CallingFromCurrentAssembly checks.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static long ReadKey()
    {
        return cipher.Decrypt();
    }

    /// <summary>
    /// A metadata token identifies the type's row in this assembly's metadata, so every value built
    /// from these tokens can change when types are added or reordered.
    /// </summary>
    private static int GetToken(Type type)
    {
        return type.MetadataToken;
    }

    /// <summary>
    /// StageOne calls StageTwo, which calls StageSix and StageThree; StageSix calls StageThree,
    /// StageThree calls StageFive, and StageFive calls no other stage, so no call cycle forms.
    /// </summary>
    private sealed class StageOneKey
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ComputeFingerprint()
        {
            return IntMixer.XorSubtract(GetToken(typeof(StageOneKey)),
                IntMixer.MixWithSubtract(
                    IntMixer.XorAdd(GetToken(typeof(StageTwoKey)), GetToken(typeof(StageFourKey))),
                    IntMixer.MixWithSubtract(GetToken(typeof(StageSixKey)) ^ 794050583, StageTwoKey.ComputeCheckValue())));
        }
    }

    private sealed class StageTwoKey
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ComputeCheckValue()
        {
            return IntMixer.XorAdd(
                IntMixer.XorAdd(StageSixKey.ComputeHashE(),
                    IntMixer.XorSubtract(GetToken(typeof(StageTwoKey)), StageThreeKey.ComputeHashB())),
                GetToken(typeof(StageOneKey)));
        }
    }

    private sealed class StageThreeKey
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ComputeHashB()
        {
            return IntMixer.XorSubtract(GetToken(typeof(StageSixKey)),
                GetToken(typeof(StageFiveKey)) ^ IntMixer.XorAdd(GetToken(typeof(StageThreeKey)),
                    IntMixer.MixWithSubtract(GetToken(typeof(StageOneKey)), StageFiveKey.ComputeHashD())));
        }
    }

    private sealed class StageFourKey
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ComputeHashC()
        {
            return IntMixer.MixWithSubtract(
                IntMixer.XorAdd(GetToken(typeof(StageThreeKey)),
                    IntMixer.MixWithSubtract(GetToken(typeof(StageFourKey)), GetToken(typeof(StageTwoKey)))),
                StageOneKey.ComputeFingerprint());
        }
    }

    /// <summary>
    /// Holds the enciphered value as two 32-bit halves, which Decrypt reassembles with high in the
    /// upper 32 bits.
    /// </summary>
    private sealed class TeaCipher
    {
        private int low;
        private int high;

        internal TeaCipher()
        {
            Encrypt(0L);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal long Decrypt()
        {
            // GetCallingAssembly names the assembly of the method that called Decrypt; a foreign
            // caller gets the same fixed value as a failed frame check, never the stored halves.
            if (Assembly.GetCallingAssembly() != typeof(TeaCipher).Assembly)
            {
                return 2918384L;
            }
            if (!CallingFromAssembly())
            {
                return 2918384L;
            }

            int[] key = new int[4];
            key[3] = 0x44444444;
            key[1] = 0x22222222;
            key[2] = 0x33333333;
            key[0] = 0x11111111;
            int v0 = low;
            int v1 = high;
            // -1640531527 is 0x9E3779B9, the XTEA round constant, and -957401312 is 0xC6EF3720,
            // that constant times 32 wrapped to 32 bits: the sum Encrypt ends with, so decryption
            // starts where encryption stopped.
            int delta = -1640531527;
            int sum = -957401312;
            for (int round = 0; round != 32; round++)
            {
                // Undoes Encrypt's rounds in reverse: v1 is restored with the key word chosen by
                // bits 11 and 12 of sum, then sum steps back and v0 uses its low two bits, so
                // Decrypt returns the value last given to Encrypt.
                v1 -= (v0 << 4 ^ v0 >> 5) + v0 ^ sum + key[sum >> 11 & 3];
                sum -= delta;
                v0 -= (v1 << 4 ^ v1 >> 5) + v1 ^ sum + key[sum & 3];
            }
            for (int i = 0; i != 4; i++)
            {
                key[i] = 0;
            }
            ulong result = (ulong)v1 << 32;
            // The uint cast keeps a negative v0 from sign-extending into the upper half: v0 = -1
            // adds only 0xFFFFFFFF, leaving v1's bits intact.
            result |= (uint)v0;
            return (long)result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void Encrypt(long value)
        {
            if (Assembly.GetCallingAssembly() != typeof(TeaCipher).Assembly)
            {
                return;
            }
            if (!CallingFromAssembly())
            {
                return;
            }

            int[] key = new int[4];
            key[1] = 0x22222222;
            key[0] = 0x11111111;
            key[2] = 0x33333333;
            key[3] = 0x44444444;
            int delta = -1640531527;
            int v0 = (int)value;
            int v1 = (int)(value >> 32);
            int sum = 0;
            for (int round = 0; round != 32; round++)
            {
                v0 += (v1 << 4 ^ v1 >> 5) + v1 ^ sum + key[sum & 3];
                sum += delta;
                v1 += (v0 << 4 ^ v0 >> 5) + v0 ^ sum + key[sum >> 11 & 3];
            }
            for (int i = 0; i != 4; i++)
            {
                key[i] = 0;
            }
            low = v0;
            high = v1;
        }
    }

    /// <summary>
    /// Mixing functions used only by the Stage classes; additions and subtractions wrap at 32 bits
    /// in the default unchecked context.
    /// </summary>
    private static class IntMixer
    {
        internal static int XorSubtract(int a, int b)
        {
            return a ^ (b + 802278507);
        }

        internal static int XorAdd(int a, int b)
        {
            return (a + 476033681) ^ (b - 1981086954);
        }

        internal static int MixWithSubtract(int a, int b)
        {
            return a ^ ((b - 710799963) ^ (a - b));
        }
    }

    private sealed class StageFiveKey
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ComputeHashD()
        {
            return IntMixer.MixWithSubtract(GetToken(typeof(StageFiveKey)),
                IntMixer.XorSubtract(GetToken(typeof(StageFourKey)),
                    IntMixer.XorAdd(GetToken(typeof(StageThreeKey)),
                        IntMixer.MixWithSubtract(GetToken(typeof(StageSixKey)),
                            IntMixer.XorSubtract(GetToken(typeof(StageTwoKey)), GetToken(typeof(StageOneKey)))))));
        }
    }

    private sealed class StageSixKey
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ComputeHashE()
        {
            return IntMixer.MixWithSubtract(
                IntMixer.XorSubtract(StageThreeKey.ComputeHashB() ^ 527758446, GetToken(typeof(StageFiveKey))),
                IntMixer.XorAdd(GetToken(typeof(StageFourKey)) ^ GetToken(typeof(StageOneKey)), -527201589));
        }
    }
}
