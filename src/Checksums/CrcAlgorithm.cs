using System;
using System.ComponentModel;
using System.Collections.Generic;

namespace CydaRen.Checksums
{
    internal sealed partial class CrcAlgorithm : global::DraveFen.SDK.DraveFenIO.HashAlgorithm, IAlgorithmInfo
    {
        /// <summary>
        /// One lookup table per parameter set is shared by all instances, and every access locks
        /// the dictionary itself. A table is reused only for a key the dictionary treats as equal.
        /// FromPreset returns a new instance on each call.
        /// </summary>
        private static Dictionary<CrcParameters, long[]> tables;
        private CrcParameters parameters;
        private long[] table;
        private long register;
        private long mask;
        private readonly object syncRoot = new global::System.Object();

        /// <summary>
        /// Creates an instance of the CRC hash algorithm with the default parameters.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public CrcAlgorithm()
            : this(CrcParameters.FromPreset(CrcPreset.Crc32))
        {
        }

        /// <summary>
        /// Creates Instance of hash class
        /// </summary>
        /// <param name="parameters">
        /// The set of parameters that affect the computation
        /// of the hash value.
        /// </param>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public CrcAlgorithm(CrcParameters parameters)
        {
            lock (this.syncRoot)
            {
                if (parameters == null)
                    throw new global::System.ArgumentNullException();
                else
                    this.parameters = parameters;

                // HashSizeValue is in bits. The Width setter has already limited it to a multiple
                // of 8 from 8 to 64, so Width / 8 in HashFinal is exact and Width - 8 is never
                // negative.
                base.HashSizeValue = this.parameters.Width;
                EnsureTable(this.parameters);
                // EnsureTable has just stored this key under the same lock object, so the lookup
                // cannot miss.
                lock (CrcAlgorithm.tables)
                    this.table = CrcAlgorithm.tables[this.parameters];

                // The reflected update shifts the register right as a signed long, which can fill
                // the top 8 bits with copies of the sign bit; this mask clears them. Example:
                // width 32 gives 2^24 - 1 = 0x00FFFFFF. Width 8 gives 0, so the new register is
                // the table entry alone.
                if (this.parameters.Width == 64)
                    mask = 0x00FFFFFFFFFFFFFF;
                else
                    mask = (long)(global::System.Math.Pow(2, this.parameters.Width - 8) - 1);

                // A reflected algorithm keeps its register in reversed bit order, so Init is
                // reversed to match. For CRC-32, 0xFFFFFFFF reversed over 32 bits is unchanged.
                this.register = this.parameters.Init;

                if (this.parameters.Reflect)
                    this.register = ReflectBits(this.register, this.parameters.Width);
            }
        }

        static CrcAlgorithm()
        {
            // The dictionary must exist before any constructor or EnsureTable locks on it; locking
            // a null reference throws.
            tables = new Dictionary<CrcParameters, long[]>();
            EnsureTable(CrcParameters.FromPreset(CrcPreset.Crc32));
        }

        /// <summary>
        /// Builds the lookup table of a parameter set once.
        /// </summary>
        /// <param name="parameters">
        /// The parameters the table is built for.
        /// </param>
        private static void EnsureTable(CrcParameters parameters)
        {
            lock (CrcAlgorithm.tables)
            {
                // The test and the Add run under one lock, so two threads cannot both add the same
                // key; Add would throw ArgumentException on a duplicate.
                if (CrcAlgorithm.tables.ContainsKey(parameters))
                    return;

                int width = parameters.Width;
                // At width 64 topBit is the sign bit, 1L << 63, and the & test still picks it out.
                long topBit = 1L << (width - 1);
                // C# masks a long shift count to six bits, so 1L << 64 equals 1 and (1L << 64) - 1
                // would be 0. Width 64 therefore takes -1, which has all bits set.
                long widthMask = (width == 64) ? -1L : (1L << width) - 1;
                // Reflected tables shift toward bit 0, so they need the polynomial in reversed bit
                // order. For CRC-32, 0x04C11DB7 becomes 0xEDB88320.
                long poly = parameters.Reflect ? ReflectBits(parameters.Polynomial, width) : parameters.Polynomial;
                long[] table = new long[256];

                for (int i = 0; i < 256; i++)
                {
                    // The reflected form feeds the index into the low byte. The normal form feeds
                    // it into the top byte of the Width-bit register, e.g. bits 24 to 31 at width
                    // 32.
                    long entry = parameters.Reflect ? i : (long)i << (width - 8);

                    for (int bit = 0; bit < 8; bit++)
                    {
                        // The reflected branch casts to ulong so the shift is logical; a set sign
                        // bit, possible at width 64, is then not copied down into the entry.
                        if (parameters.Reflect)
                            entry = (long)((ulong)entry >> 1) ^ (((entry & 1) != 0) ? poly : 0);
                        else
                            entry = (entry << 1) ^ (((entry & topBit) != 0) ? poly : 0);
                    }

                    // Non-reflected entries are shifted left eight times and pick up bits above
                    // Width; this trims each entry back to Width bits.
                    table[i] = entry & widthMask;
                }

                // The table is complete before it becomes visible to other instances.
                CrcAlgorithm.tables.Add(parameters, table);
            }
        }

        /// <summary>
        /// Reverses the order of the lowest bits of a value.
        /// </summary>
        /// <param name="value">
        /// The value to reflect.
        /// </param>
        /// <param name="bits">
        /// The number of bits to reverse.
        /// </param>
        /// <returns>
        /// The reflected value.
        /// </returns>
        private static long ReflectBits(long value, int bits)
        {
            // Only the lowest `bits` bits of value are read, and higher bits are dropped. Example:
            // ReflectBits(0x01, 8) = 0x80 and ReflectBits(0x0D, 4) = 0x0B.
            long reflected = 0;

            for (int i = 0; i < bits; i++, value >>= 1)
                reflected = (reflected << 1) | (value & 1);

            return reflected;
        }

        /// <summary>
        /// Gets the parameters that affect the computation of the
        /// hash value.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public global::DraveFen.SDK.DraveFenIO.HashAlgorithmParameters Parameters
        {
            get
            {
                return this.parameters;
            }
        }

        /// <summary>
        /// Initializes an implementation of HashAlgorithm.  This method must be
        /// called before using any of the hashing methods on an implementation
        /// of HashAlgorithm.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public override void Initialize()
        {
            lock (this.syncRoot)
            {
                base.Initialize();

                // This repeats the constructor's register setup, and the two must stay in step.
                this.register = this.parameters.Init;

                if (this.parameters.Reflect)
                    this.register = ReflectBits(this.register, this.parameters.Width);
            }
        }

        /// <summary>
        /// Routes data written to the object into the specific hash algorithm
        /// for computing the hash.
        /// </summary>
        /// <param name="array">
        /// The input to compute the hash code for.
        /// </param>
        /// <param name="ibStart">
        /// The offset into the byte array from which to begin using data.
        /// </param>
        /// <param name="cbSize">
        /// The number of bytes in the byte array to use as data.
        /// </param>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            lock (this.syncRoot)
            {
                for (int i = ibStart; i < cbSize + ibStart; i++)
                {
                    // In the non-reflected path, bits shifted above Width are never cleared. They
                    // cannot reach the index after the & 0xFF, and HashFinal reads only the low
                    // Width / 8 bytes; at width 64 they leave the long altogether. In both paths
                    // an empty range (cbSize 0) leaves the register unchanged.
                    if (this.parameters.Reflect)
                        this.register = (((this.register >> 8) & mask) ^ table[(this.register ^ array[i]) & 0xFF]);
                    else
                        this.register = ((this.register << 8) ^ table[((this.register >> (this.parameters.Width - 8)) ^ array[i]) & 0xFF]);
                }
            }
        }

        /// <summary>
        /// Finalizes the hash computation after the last data is processed by the
        /// HashAlgorithm.
        /// </summary>
        /// <returns>
        /// The computed hash code.
        /// </returns>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        protected override byte[] HashFinal()
        {
            lock (this.syncRoot)
            {
                // XorOut is applied to the live register, and nothing resets it here. Initialize
                // must run before the next computation to restore Init.
                this.register ^= this.parameters.XorOut;
                int lg = this.parameters.Width / 8;

                byte[] hash = new byte[lg];

                // Bytes are written most significant first, with the low byte last. Example: width
                // 16 and register 0x1234 give { 0x12, 0x34 }.
                for (int i = lg - 1, j = 0; i >= 0; i--, j += 8)
                    hash[i] = (byte)((this.register >> j) & 0xFF);

                return hash;
            }
        }
    }

    /// <summary>
    /// EnsureTable reverses Polynomial itself when Reflect is set, so it is given unreversed.
    /// Reflect governs both input and output bit order.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
    internal sealed class CrcParameters : global::DraveFen.SDK.DraveFenIO.HashAlgorithmParameters
    {
        private int width;
        private long polynomial;
        private long init;
        private long xorOut;
        private bool reflect;

        /// <summary>
        /// Constructor for CRC Parameters
        /// </summary>
        /// <param name="hashSize">
        /// The size of the hash that is to be computed.
        /// </param>
        /// <param name="poly">
        /// The polynomial divisor.
        /// </param>
        /// <param name="seed">
        /// The initial register value.
        /// </param>
        /// <param name="xor">
        /// The value to XOR the output with.
        /// </param>
        /// <param name="reverse">
        /// Specifies whether the algorithm reverses the bits on the output/input.
        /// </param>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        internal CrcParameters(int hashSize, long poly, long seed, long xor, bool reverse)
        {
            this.Width = hashSize;
            this.Polynomial = poly;
            this.Init = seed;
            this.XorOut = xor;
            this.Reflect = reverse;
        }

        /// <summary>
        /// Gets or sets the hash size.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        internal int Width
        {
            get
            {
                return this.width;
            }

            // HashFinal, EnsureTable and the CRC constructor all rely on this range. Width / 8 is
            // exact, and Width - 8 is never negative.
            set
            {
                // check value is multiple of 8, and is greater than or equal to 8bits (1 byte), and less
                // than or equal to 64bits(8 bytes)
                if ((value % 8 == 0) && (value >= 8 && value <= 64))
                    this.width = value;
                else
                    throw new global::System.ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Gets or sets the polynomial divisor.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        internal long Polynomial
        {
            get
            {
                return this.polynomial;
            }
            set
            {
                this.polynomial = value;
            }
        }

        /// <summary>
        /// Gets or sets the initial register value.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        internal long Init
        {
            get
            {
                return this.init;
            }
            set
            {
                this.init = value;
            }
        }

        /// <summary>
        /// Gets or sets the value to XOR the output with.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        internal long XorOut
        {
            get
            {
                return this.xorOut;
            }

            set
            {
                this.xorOut = value;
            }
        }

        /// <summary>
        /// Gets or sets the algorithm reverses the bits on the output/input.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        internal bool Reflect
        {
            get
            {
                return this.reflect;
            }

            set
            {
                this.reflect = value;
            }
        }

        /// <summary>
        /// Returns string representation of the CRC Parameters
        /// </summary>
        /// <returns>
        /// The string representation of the object.
        /// </returns>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public override string ToString()
        {
            // The format text comes from the string table and takes six arguments, {0} to {5}. If
            // the id is missing, GetString returns null and string.Format throws
            // ArgumentNullException.
            return string.Format(global::System.Globalization.CultureInfo.InvariantCulture,
                    EmbeddedResourceLoader.GetString(2339), this.GetType().Name, this.Width, this.Polynomial, this.Init, this.XorOut, this.Reflect);
        }

        /// <summary>
        /// Returns the parameters of a standard CRC preset.
        /// </summary>
        /// <param name="preset">
        /// The preset.
        /// </param>
        /// <returns>
        /// The parameters of the preset.
        /// </returns>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        internal static CrcParameters FromPreset(CrcPreset preset)
        {
            switch (preset)
            {
                case CrcPreset.Crc8: return new CrcParameters(8, 0x07, 0x00, 0x00, false);
                case CrcPreset.Crc8ICode: return new CrcParameters(8, 0x1D, 0xFD, 0x00, false);
                case CrcPreset.Crc8Itu: return new CrcParameters(8, 0x07, 0x00, 0x55, false);
                case CrcPreset.Crc8Maxim: return new CrcParameters(8, 0x31, 0x00, 0x00, true);
                case CrcPreset.Crc8Wcdma: return new CrcParameters(8, 0x9B, 0x00, 0x00, true);
                // Several presets share one parameter set, but each call still returns a new
                // instance.
                case CrcPreset.Crc16:
                case CrcPreset.Crc16Arc:
                case CrcPreset.Crc16Ibm:
                case CrcPreset.Crc16Lha: return new CrcParameters(16, 0x8005, 0x0000, 0x0000, true);
                case CrcPreset.Crc16Ccitt:
                case CrcPreset.Crc16Kermit: return new CrcParameters(16, 0x1021, 0x0000, 0x0000, true);
                case CrcPreset.Crc16CcittFalse: return new CrcParameters(16, 0x1021, 0xFFFF, 0x0000, false);
                case CrcPreset.Crc16Maxim: return new CrcParameters(16, 0x8005, 0x0000, 0xFFFF, true);
                case CrcPreset.Crc16Usb: return new CrcParameters(16, 0x8005, 0xFFFF, 0xFFFF, true);
                case CrcPreset.Crc16X25: return new CrcParameters(16, 0x1021, 0xFFFF, 0xFFFF, true);
                case CrcPreset.Crc16XModem:
                case CrcPreset.Crc16ZModem: return new CrcParameters(16, 0x1021, 0x0000, 0x0000, false);
                case CrcPreset.Crc16XKermit: return new CrcParameters(16, 0x8408, 0x0000, 0x0000, true);
                case CrcPreset.Crc24:
                case CrcPreset.Crc24OpenPgp: return new CrcParameters(24, 0x864CFB, 0xB704CE, 0x000000, false);
                case CrcPreset.Crc32:
                case CrcPreset.Crc32Pkzip:
                case CrcPreset.Crc32Itu: return new CrcParameters(32, 0x04C11DB7, 0xFFFFFFFF, 0xFFFFFFFF, true);
                case CrcPreset.Crc32Bzip2: return new CrcParameters(32, 0x04C11DB7, 0xFFFFFFFF, 0xFFFFFFFF, false);
                case CrcPreset.Crc32Iscsi: return new CrcParameters(32, 0x1EDC6F41, 0xFFFFFFFF, 0xFFFFFFFF, true);
                case CrcPreset.Crc32JamCrc: return new CrcParameters(32, 0x04C11DB7, 0xFFFFFFFF, 0x00000000, true);
                case CrcPreset.Crc32Posix:
                case CrcPreset.Crc32Cksum: return new CrcParameters(32, 0x04C11DB7, 0x00000000, 0xFFFFFFFF, false);
                case CrcPreset.Crc32Mpeg2: return new CrcParameters(32, 0x04C11DB7, 0xFFFFFFFF, 0x00000000, false);
                // This polynomial is below long.MaxValue, so it needs no cast. The Crc64Jones
                // polynomial does not fit and is cast unchecked to keep its bit pattern.
                case CrcPreset.Crc64: return new CrcParameters(64, 0x42F0E1EBA9EA3693, 0, 0, false);
                // -1 sets all 64 bits. The 32-bit presets write 0xFFFFFFFF instead, a positive
                // long with only the low 32 bits set.
                case CrcPreset.Crc64We: return new CrcParameters(64, 0x42F0E1EBA9EA3693, -1, -1, false);
                case CrcPreset.Crc64Iso: return new CrcParameters(64, 0x000000000000001B, 0, 0, true);
                case CrcPreset.Crc64Jones: return new CrcParameters(64, unchecked((long)0xAD93D23594C935A9), 0, 0, true);

                // Any value not listed throws, including an enum value cast from an int.
                default: throw new global::System.ArgumentOutOfRangeException();
            }
        }
    }

    internal enum CrcPreset
    {
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Crc8 = 0,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Crc8ICode = 1,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Crc8Itu = 2,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Crc8Maxim = 3,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Crc8Wcdma = 4,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Crc16 = 5,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Crc16Arc = 6,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Crc16Ibm = 7,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Crc16Lha = 8,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Crc16Ccitt = 9,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Crc16Kermit = 10,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Crc16CcittFalse = 11,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Crc16Maxim = 12,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Crc16Usb = 13,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Crc16X25 = 14,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Crc16XModem = 15,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Crc16ZModem = 16,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Crc16XKermit = 17,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Crc24 = 18,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Crc24OpenPgp = 19,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Crc32 = 20,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Crc32Pkzip = 21,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Crc32Itu = 22,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Crc32Bzip2 = 23,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Crc32Iscsi = 24,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Crc32JamCrc = 25,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Crc32Posix = 26,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Crc32Cksum = 27,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Crc32Mpeg2 = 28,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Crc64 = 29,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Crc64We = 30,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Crc64Iso = 31,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Crc64Jones = 32,
    }
}
