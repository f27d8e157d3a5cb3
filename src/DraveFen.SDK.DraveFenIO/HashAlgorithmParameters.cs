using System;
using System.ComponentModel;

using CydaRen.Checksums;

namespace DraveFen.SDK.DraveFenIO
{
    /// <summary>
    /// HashAlgorithmParameters abstract class.  This class is the base class from
    /// which all hash algorithm parameters classes derive.  It is used to store the
    /// parameters that affect the computation of a hash implementation's value.
    /// </summary>
    public abstract class HashAlgorithmParameters
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the HashAlgorithmParameters.
        /// </summary>
        protected HashAlgorithmParameters()
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns the string representation of the parameters.
        /// </summary>
        /// <returns>
        /// The string representation of the object.
        /// </returns>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public abstract override string ToString();

        /// <summary>
        /// Returns the hash code of the string representation of the parameters.
        /// </summary>
        /// <returns>
        /// A 32-bit signed integer hash code.
        /// </returns>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public override int GetHashCode()
        {
            // The hash code follows ToString, so every value that affects the hash must appear in
            // a subclass's string form. Equal strings give equal hash codes.
            return this.ToString().GetHashCode();
        }

        /// <summary>
        /// Determines whether the specified HashAlgorithmParameters instance
        /// is equal to the current HashAlgorithmParameters.
        /// </summary>
        /// <param name="obj">
        /// An instance of HashAlgorithmParameters being compared.
        /// </param>
        /// <returns>
        /// Returns true if the two instances of HashAlgorithmParameters are the same.
        /// </returns>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public override bool Equals(Object obj)
        {
            // Null is never equal, and it is checked before obj.GetHashCode() is called on it.
            if (obj == null)
                return false;

            // Equality needs equal hash codes of the string forms and the exact same runtime type,
            // so a derived parameters class never equals its base.
            if (this.GetHashCode() == obj.GetHashCode())
                return this.GetType().Equals(obj.GetType());

            return false;
        }

        #endregion
    }
}
