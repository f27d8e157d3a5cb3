using System.ComponentModel;

namespace CydaRen.Checksums
{
    /// <summary>
    /// Exposes the parameters of a hash algorithm.
    /// </summary>
    internal interface IAlgorithmInfo
    {
        /// <summary>
        /// Gets the parameters that affect the computation of the
        /// hash value.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        DraveFen.SDK.DraveFenIO.HashAlgorithmParameters Parameters { get; }
    }
}
