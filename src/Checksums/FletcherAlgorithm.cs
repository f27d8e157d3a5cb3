using System;
using System.ComponentModel;

namespace CydaRen.Checksums
{
    /// <summary>
    /// This is a Fletcher checksum taken over single bytes, with both running sums kept mod
    /// 2^(HashSize / 2) - 1. Every step that changes state runs under syncRoot.
    /// </summary>
    internal sealed class FletcherAlgorithm : global::DraveFen.SDK.DraveFenIO.HashAlgorithm, IAlgorithmInfo
    {
        private FletcherParameters parameters;
        private readonly object syncRoot = new global::System.Object();
        private uint sum1;
        private uint sum2;
        private uint modulus;

        /// <summary>
        /// Creates an instance of the Fletcher checksum algorithm with the default parameters.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public FletcherAlgorithm()
            : this(FletcherParameters.FromPreset(FletcherPreset.Fletcher32))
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
        public FletcherAlgorithm(FletcherParameters parameters)
        {
            lock (this.syncRoot)
            {
                if (parameters == null)
                    throw new global::System.ArgumentNullException();
                else
                    this.parameters = parameters;

                base.HashSizeValue = this.parameters.HashSize;
                // With HashSize 8, 16 or 32 this gives 15, 255 or 65535. Math.Pow is exact for
                // these powers of two.
                this.modulus = (uint)(global::System.Math.Pow(2, this.parameters.HashSize / 2) - 1);
            }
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

                // HashFinal does not clear the sums; only this method does. A new instance starts
                // them at the uint default of 0.
                this.sum1 = 0;
                this.sum2 = 0;
                // Recomputing here picks up a HashSize changed through the parameters object since
                // construction. HashSizeValue, set in the constructor, is not updated.
                this.modulus = (uint)(global::System.Math.Pow(2, this.parameters.HashSize / 2) - 1);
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
            // ensure that the object state can't be changed while we are performing the hashing
            lock (this.syncRoot)
            {
                for (int i = ibStart; i < ibStart + cbSize; i++)
                {
                    // Both sums are reduced on every byte, so each stays below modulus and adding
                    // a byte cannot overflow a uint. Bytes are summed one at a time for every
                    // size, including 32. Example for 16 bits over { 0x01, 0x02 }: sum1 goes 1, 3
                    // and sum2 goes 1, 4.
                    this.sum1 = (this.sum1 + array[i]) % modulus;
                    this.sum2 = (this.sum2 + sum1) % modulus;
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
            // ensure that the object state can't be changed while we are performing the finalization
            lock (this.syncRoot)
            {
                // The HashSize setter allows only 8, 16 or 32, so one of the branches below
                // replaces this value.
                byte[] hash = EmptyHashHolder.EmptyBytes;

                if (this.parameters.HashSize == 32)
                {
                    // 32bit hash
                    byte[] temp = new byte[4];
                    // The 32-bit hash is written big-endian, sum2 before sum1, each high byte
                    // first. Example: sum2 0x0102 and sum1 0x0304 give { 0x01, 0x02, 0x03, 0x04 }.
                    temp[0] = (byte)((sum2 >> 8) & 0xFF);
                    temp[1] = (byte)(sum2 & 0xFF);
                    temp[2] = (byte)((sum1 >> 8) & 0xFF);
                    temp[3] = (byte)(sum1 & 0xFF);

                    hash = temp;
                }
                else if (this.parameters.HashSize == 16)
                {
                    // 16bit hash
                    byte[] temp = new byte[2];
                    // Example: sum1 3 and sum2 4 give { 0x04, 0x03 }.
                    temp[0] = (byte)(sum2 & 0xFF);
                    temp[1] = (byte)(sum1 & 0xFF);

                    hash = temp;
                }
                else if (this.parameters.HashSize == 8)
                {
                    byte[] temp = new byte[1];
                    // With modulus 15 each sum is at most 14, so sum2 fills the high nibble and
                    // sum1 the low one. Example: sum2 4 and sum1 3 give 0x43.
                    temp[0] = (byte)(((sum2 << 4) & 0xFF) | sum1);
                    hash = temp;
                }

                return hash;
            }
        }
    }

    internal sealed class FletcherParameters : global::DraveFen.SDK.DraveFenIO.HashAlgorithmParameters
    {
        private int hashSize;

        /// <summary>
        /// Constructor for Fletcher Parameters
        /// </summary>
        /// <param name="hashSize">
        /// The size of the hash that is to be computed.
        /// </param>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public FletcherParameters(int hashSize)
        {
            this.HashSize = hashSize;
        }

        /// <summary>
        /// Gets or sets the hash size.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public int HashSize
        {
            get
            {
                return this.hashSize;
            }

            // The modulus and HashFinal depend on this set of values. Any other value throws
            // before the field changes.
            set
            {
                // require values are one of the following
                switch (value)
                {
                    case 8:  
                    case 16: 
                    case 32: this.hashSize = value; break;

                    default: throw new global::System.ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Returns the parameters of a preset: 8, 16 or 32 bit.
        /// </summary>
        /// <param name="preset">
        /// The preset.
        /// </param>
        /// <returns>
        /// The parameters of the preset.
        /// </returns>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public static FletcherParameters FromPreset(FletcherPreset preset)
        {
            switch (preset)
            {
                case FletcherPreset.Fletcher8: return new FletcherParameters(8);
                case FletcherPreset.Fletcher16: return new FletcherParameters(16);
                case FletcherPreset.Fletcher32: return new FletcherParameters(32);

                default: throw new global::System.ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Returns string representation of the Fletcher Parameters
        /// </summary>
        /// <returns>
        /// The string representation of the object.
        /// </returns>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public override string ToString()
        {
            return string.Format(global::System.Globalization.CultureInfo.InvariantCulture, EmbeddedResourceLoader.GetString(2258), this.GetType().Name, this.HashSize);
        }
    }

    internal enum FletcherPreset
    {
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Fletcher8 = 0,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Fletcher16 = 1,
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        Fletcher32 = 2,
    }
}
