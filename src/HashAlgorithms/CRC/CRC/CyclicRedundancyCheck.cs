using System;
using System.ComponentModel;
using System.Collections.Generic;

namespace CydaRen.Checksums
{
    internal sealed partial class CrcAlgorithm : global::DraveFen.SDK.DraveFenIO.HashAlgorithm
    {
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
            : this(CrcParameters.FromPreset(CrcPreset.Preset20))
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

                base.HashSizeValue = this.parameters.Width;
                EnsureTable(this.parameters);
                this.table = CrcAlgorithm.tables[this.parameters];

                if (this.parameters.Width == 64)
                    mask = 0x00FFFFFFFFFFFFFF;
                else
                    mask = (long)(global::System.Math.Pow(2, this.parameters.Width - 8) - 1);

                this.register = this.parameters.Init;

                if (this.parameters.Reflect)
                    this.register = ReflectBits(this.register, this.parameters.Width);
            }
        }

        static CrcAlgorithm()
        {
            tables = new Dictionary<CrcParameters, long[]>();
            EnsureTable(CrcParameters.FromPreset(CrcPreset.Preset20));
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
                this.register ^= this.parameters.XorOut;
                int lg = this.parameters.Width / 8;

                byte[] hash = new byte[lg];

                for (int i = lg - 1, j = 0; i >= 0; i--, j += 8)
                    hash[i] = (byte)((this.register >> j) & 0xFF);

                return hash;
            }
        }
    }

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
            return string.Format(global::System.Globalization.CultureInfo.InvariantCulture,
                    EmbeddedResourceLoader.GetString(2339), this.GetType().Name, this.Width, this.Polynomial, this.Init, this.XorOut, this.Reflect);
        }
    }

    internal enum CrcPreset
    {
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Preset0 = 0,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Preset1 = 1,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Preset2 = 2,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Preset3 = 3,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Preset4 = 4,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Preset5 = 5,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Preset6 = 6,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Preset7 = 7,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Preset8 = 8,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Preset9 = 9,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Preset10 = 10,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Preset11 = 11,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Preset12 = 12,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Preset13 = 13,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Preset14 = 14,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Preset15 = 15,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Preset16 = 16,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Preset17 = 17,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Preset18 = 18,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Preset19 = 19,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Preset20 = 20,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Preset21 = 21,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Preset22 = 22,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Preset23 = 23,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Preset24 = 24,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Preset25 = 25,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Preset26 = 26,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Preset27 = 27,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Preset28 = 28,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Preset29 = 29,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Preset30 = 30,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Preset31 = 31,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Preset32 = 32,
    }
}
