/*
 * Derives a 64-bit key from this assembly's identity and from the metadata tokens of its own
 * nested types, and keeps it encrypted in a static field. ComputeKey first checks that the calling
 * assembly and the stack frame above it belong to this assembly. Under a lock it then asks
 * TeaCipher for a stored value, where zero means none is stored. If none is stored, it hashes the
 * public key token, the simple name and two token-derived ints, stores the result through
 * TeaCipher.Encrypt and returns it. The TokenMixer classes and SeedDerivation call one another and
 * HashMixer to fold type tokens into ints, so anything that changes those types' metadata tokens
 * changes the key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Runtime.CompilerServices;

static class AssemblyFingerprint
{
    /// <summary>
    /// Contains a Seed value that has been loaded by this Type
    /// </summary>
    static TeaCipher globalSeed = new TeaCipher();

    /// <summary>
    /// Gets the Seed associated with this assembly
    /// </summary>
    /// <returns>The stored seed, calculated and stored on first use</returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static long ComputeKey()
    {
        // Both guards return 0 instead of the key. NoInlining keeps ComputeKey as its own frame,
        // so GetCallingAssembly and the fixed frame index in CheckStackTrace see the intended
        // callers.
        if (Assembly.GetCallingAssembly() != typeof(AssemblyFingerprint).Assembly)
            return 0;
        if (!VerifyCaller())
            return 0;

        long seedResult = 0;
        // The lock makes the read, compute and store one step, so concurrent first calls compute
        // in turn and later ones read the stored value. A computed seed of exactly zero looks the
        // same as "not stored" and would be recomputed on every call.
        lock (globalSeed)
        {
            //If our seed isn't populated then calculate it.
            if ((seedResult = globalSeed.Decrypt()) == 0)
            {
                Assembly executing = Assembly.GetExecutingAssembly();

                List<byte> byteValues = new List<byte>();

                AssemblyName assemblyName;
                try
                {
                    // If GetName throws, an AssemblyName parsed from the full display name is used
                    // instead to supply the name and token.
                    assemblyName = executing.GetName();
                }
                catch
                {
                    assemblyName = new AssemblyName(executing.FullName);
                }
                byte[] publicKey = assemblyName.GetPublicKeyToken();
                // An empty token, as for an assembly without a strong name, is treated like a
                // missing one, so only a non-empty token adds bytes.
                if (publicKey != null && publicKey.Length == 0)
                    publicKey = null;
                if (publicKey != null)
                    byteValues.AddRange(publicKey);

                // These are the UTF-16 little-endian bytes of the simple name, two per character.
                byteValues.AddRange(Encoding.Unicode.GetBytes(assemblyName.Name));

                //mix in type metadata identifiers
                int valueHashHigh = GetMetadataToken(typeof(AssemblyFingerprint));
                // ComputeChecksumA pulls in E, C, SeedDerivation, D and B in turn, so this int
                // depends on the tokens of every nested mixer type.
                int valueHashLow = TokenMixerA.ComputeChecksumA();

                // The two ints are interleaved byte by byte in a fixed order, and changing this
                // order changes every key.
                byteValues.Add((byte)(valueHashHigh >> 24));
                byteValues.Add((byte)(valueHashLow >> 16));
                byteValues.Add((byte)(valueHashHigh >> 8));
                byteValues.Add((byte)valueHashLow);
                byteValues.Add((byte)(valueHashHigh >> 16));
                byteValues.Add((byte)(valueHashLow >> 8));
                byteValues.Add((byte)valueHashHigh);
                byteValues.Add((byte)(valueHashLow >> 24));

                int count = byteValues.Count,
                    index = 0;
                ulong rotatingHash = 0;
                // Each byte is added and then spread with a shift-add and a shift-xor. For
                // example, a first byte of 1 starting from zero becomes 0x100001 after the add and
                // 0x100101 after the xor. Each byte is zeroed in the list once it has been
                // consumed.
                while (index != count)
                {
                    rotatingHash += byteValues[index];
                    rotatingHash += rotatingHash << 20;
                    rotatingHash ^= rotatingHash >> 12;
                    byteValues[index] = 0;
                    index++;
                }
                // Final mixing steps spread bits across the whole 64-bit value before it is
                // reinterpreted as a signed long.
                rotatingHash += rotatingHash << 6;
                rotatingHash ^= rotatingHash >> 22;
                rotatingHash += rotatingHash << 30;

                //assign our seed result
                seedResult = (long)rotatingHash;

                // The value after this XOR with a fixed constant is both what is stored and what
                // callers receive.
                seedResult ^= -5681880665654092034L;

                //set our associated store
                globalSeed.Encrypt(seedResult);
            }
        }
        return seedResult;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool VerifyCaller()
    {
        // VerifyCaller adds exactly one frame between CheckStackTrace and the guarded method, and
        // the frame index 3 in CheckStackTrace counts on that.
        if (!CheckStackTrace())
            return false;
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool CheckStackTrace()
    {
        //Perform a stack trace to ensure a method from this assembly is calling current method.
        System.Diagnostics.StackTrace callStack = new System.Diagnostics.StackTrace();
        // Frame 0 is CheckStackTrace, 1 is VerifyCaller, 2 is the guarded method (ComputeKey,
        // Decrypt or Encrypt), and 3 is whoever called it. A missing frame or method gives a null
        // type and fails the check.
        System.Diagnostics.StackFrame frame = callStack.GetFrame(3);
        MethodBase callingMethod = frame == null ? null : frame.GetMethod();
        Type methodType = callingMethod == null ? null : callingMethod.DeclaringType;
        // A frame declared by RuntimeMethodHandle is rejected outright.
        if (methodType == typeof(RuntimeMethodHandle))
            return false;

        if (methodType == null)
            return false;

        // Otherwise only a caller whose declaring type is in this assembly passes.
        if (methodType.Assembly != typeof(AssemblyFingerprint).Assembly)
            return false;
        return true;
    }

    static int GetMetadataToken(Type type)
    {
        // Tokens come from the compiled metadata, so every mixer below returns the same int for a
        // given build.
        return type.MetadataToken;
    }

    sealed class SeedDerivation
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int DeriveSeed()
        {
            // This is reached only through ComputeChecksumC.
            return HashMixer.MixThird(
                HashMixer.MixFirst(TokenMixerD.ComputeChecksumD() ^ 527758446, GetMetadataToken(typeof(TokenMixerB))),
                HashMixer.MixSecond(GetMetadataToken(typeof(TokenMixerA)) ^ GetMetadataToken(typeof(TokenMixerE)), -1864429196));
        }
    }

    /// <summary>
    /// All three mixers combine two ints with fixed offsets in unchecked arithmetic, so wraparound
    /// never throws.
    /// </summary>
    static class HashMixer
    {
        internal static int MixFirst(int left, int right)
        {
            return unchecked(left ^ (right + 763856333));
        }

        internal static int MixSecond(int left, int right)
        {
            return unchecked((left - 1439067777) ^ (right - 1427862539));
        }

        internal static int MixThird(int left, int right)
        {
            // With right 0 this gives left ^ 145115695 ^ left, so the left input cancels and the
            // result is 145115695.
            return unchecked(left ^ ((right + 145115695) ^ (left - right)));
        }
    }

    sealed class TokenMixerA
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ComputeChecksumA()
        {
            // The calls run A to E to C, and C to SeedDerivation and D, each of which reaches B.
            // There is no cycle, so the recursion ends at ComputeChecksumB, which reads only
            // tokens.
            return HashMixer.MixThird(
                HashMixer.MixSecond(GetMetadataToken(typeof(TokenMixerD)), HashMixer.MixThird(GetMetadataToken(typeof(TokenMixerA)), GetMetadataToken(typeof(TokenMixerC)))),
                TokenMixerE.ComputeChecksumE());
        }
    }

    sealed class TokenMixerB
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ComputeChecksumB()
        {
            return HashMixer.MixThird(
                GetMetadataToken(typeof(TokenMixerB)),
                HashMixer.MixFirst(
                    GetMetadataToken(typeof(TokenMixerA)),
                    HashMixer.MixSecond(
                        GetMetadataToken(typeof(TokenMixerD)),
                        HashMixer.MixThird(
                            GetMetadataToken(typeof(SeedDerivation)),
                            HashMixer.MixFirst(GetMetadataToken(typeof(TokenMixerC)), GetMetadataToken(typeof(TokenMixerE)))))));
        }
    }

    sealed class TokenMixerC
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ComputeChecksumC()
        {
            return HashMixer.MixSecond(
                HashMixer.MixSecond(SeedDerivation.DeriveSeed(), HashMixer.MixFirst(GetMetadataToken(typeof(TokenMixerC)), TokenMixerD.ComputeChecksumD())),
                GetMetadataToken(typeof(TokenMixerE)));
        }
    }

    sealed class TokenMixerD
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ComputeChecksumD()
        {
            return HashMixer.MixFirst(
                GetMetadataToken(typeof(SeedDerivation)),
                GetMetadataToken(typeof(TokenMixerB)) ^ HashMixer.MixSecond(GetMetadataToken(typeof(TokenMixerD)), HashMixer.MixThird(GetMetadataToken(typeof(TokenMixerE)), TokenMixerB.ComputeChecksumB())));
        }
    }

    /// <summary>
    /// Holds one 64-bit value as two halves encrypted by an XTEA-style 32-round cipher with a fixed
    /// four-word key. Both fields being zero means nothing is stored.
    /// </summary>
    sealed class TeaCipher
    {
        private int seedLow;
        private int seedHigh;

        /// <summary>
        /// Gets the stored Seed value, or 0 while none is stored
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal long Decrypt()
        {
            // On a failed assembly or stack check it returns a fixed non-zero value, not the seed.
            if (Assembly.GetCallingAssembly() != typeof(TeaCipher).Assembly)
                return 2918384L;
            if (!VerifyCaller())
                return 2918384L;
            if (seedLow == 0 && seedHigh == 0)
                return 0;

            int[] mapped = new int[4];
            mapped[3] = 0x44444444;
            mapped[1] = 0x22222222;
            mapped[2] = 0x33333333;
            mapped[0] = 0x11111111;
            int low = seedLow,
                high = seedHigh;
            // sum starts at 32 times delta modulo 2^32, which is the value Encrypt's sum reaches
            // after its 32 rounds, so these rounds undo Encrypt step by step.
            int delta = unchecked((int)0x9E3779B9),
                sum = unchecked((int)0xC6EF3720);

            const int rounds = 32;
            int round = 0;
            while (round != rounds)
            {
                // In C#, + binds tighter than ^, so each step is (shifts + word) ^ (sum + key
                // word). The int >> is an arithmetic shift, as in Encrypt, which keeps the two
                // inverse.
                high -= ((low << 4) ^ (low >> 5)) + low ^ sum + mapped[(sum >> 11) & 3];
                sum -= delta;
                low -= ((high << 4) ^ (high >> 5)) + high ^ sum + mapped[sum & 3];
                round++;
            }

            //clear out our mapping
            int clear = 0;
            while (clear != 4)
            {
                mapped[clear] = 0;
                clear++;
            }

            // high becomes the upper 32 bits. The uint cast stops sign extension, so a low of -1
            // adds 0xFFFFFFFF rather than filling the upper half.
            ulong seedResult = (ulong)high << 32;
            seedResult |= (uint)low;
            return (long)seedResult;
        }

        /// <summary>
        /// Stores the Seed value
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void Encrypt(long value)
        {
            if (Assembly.GetCallingAssembly() != typeof(TeaCipher).Assembly)
                return;
            if (!VerifyCaller())
                return;

            int[] mapped = new int[4];
            mapped[1] = 0x22222222;
            mapped[0] = 0x11111111;
            mapped[2] = 0x33333333;
            mapped[3] = 0x44444444;
            int delta = unchecked((int)0x9E3779B9),
                sum = 0;
            // value is split into its low and high 32-bit halves, and Decrypt rejoins them in the
            // same order.
            int low = (int)value,
                high = (int)(value >> 32);
            const int rounds = 32;

            int round = 0;
            while (round != rounds)
            {
                low += ((high << 4) ^ (high >> 5)) + high ^ sum + mapped[sum & 3];
                sum += delta;
                high += ((low << 4) ^ (low >> 5)) + low ^ sum + mapped[(sum >> 11) & 3];
                round++;
            }

            //clear out our mapping
            int clear = 0;
            while (clear != 4)
            {
                mapped[clear] = 0;
                clear++;
            }

            // The ciphertext halves are what Decrypt later reads and reverses.
            seedLow = low;
            seedHigh = high;
        }
    }

    sealed class TokenMixerE
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ComputeChecksumE()
        {
            // This calls ComputeChecksumC, which brings in SeedDerivation, D and B.
            return HashMixer.MixFirst(
                GetMetadataToken(typeof(TokenMixerE)),
                HashMixer.MixThird(
                    HashMixer.MixSecond(GetMetadataToken(typeof(TokenMixerC)), GetMetadataToken(typeof(TokenMixerA))),
                    HashMixer.MixThird(GetMetadataToken(typeof(SeedDerivation)) ^ -2019815552, TokenMixerC.ComputeChecksumC())));
        }
    }
}
