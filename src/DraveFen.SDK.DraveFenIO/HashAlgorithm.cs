using System;
using System.IO;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Globalization;
using System.Reflection;

using CydaRen.Checksums;

namespace DraveFen.SDK.DraveFenIO
{
    /// <summary>
    /// HashAlgorithm abstract class.  This class is the base class from which all
    /// hash algorithms derive.
    /// </summary>
    public abstract class HashAlgorithm : System.Security.Cryptography.HashAlgorithm
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the HashAlgorithm class.
        /// </summary>
        protected HashAlgorithm()
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Initializes an implementation of HashAlgorithm.  This method must be
        /// called before using any of the hashing methods on an implementation
        /// of HashAlgorithm.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public override void Initialize()
        {
            // Clears the base State field, which the framework's block transform methods use to
            // track whether a computation is under way.
            this.State = 0;
        }

        /// <summary>
        /// Provides a String representation of the hash algorithm, with its
        /// parameters set if the parameters class is implemented
        /// </summary>
        /// <returns>
        /// The String representation of the hash algorithm.
        /// </returns>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public override string ToString()
        {
            // Only types that implement IAlgorithmInfo get their parameters in the text; any other
            // type yields just the base text, its type name.
            IAlgorithmInfo info = this as IAlgorithmInfo;

            if (info != null)
                return string.Format(CultureInfo.InvariantCulture, EmbeddedResourceLoader.GetString(2279), base.ToString(), info.Parameters.ToString());
            else
                return base.ToString();
        }

        #endregion

        #region Public Static Methods

        /// <summary>
        /// Creates an instance of the default hash algorithm.
        /// </summary>
        /// <returns>
        /// The default HashAlgorithm implementation.
        /// </returns>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public static System.Security.Cryptography.HashAlgorithm Create()
        {
            // The default name comes from an embedded resource and goes through the same prefixing
            // and lookup as any other name.
            return Create(EmbeddedResourceLoader.GetString(2296));
        }

        /// <summary>
        /// Creates an instance of the specified hash algorithm.
        /// </summary>
        /// <param name="hashName">
        /// The hash name that indicates which hash algorithm to create.
        /// </param>
        /// <returns>
        /// The hash algorithm implementation specified by <b>hashName</b>. Returns
        /// the fallback algorithm if the created type is not a hash algorithm.
        /// </returns>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public static System.Security.Cryptography.HashAlgorithm Create(string hashName)
        {
            string assemblyName = Assembly.GetExecutingAssembly().GetName().Name;

            // ensure the hash name is prefixed with the assembly name
            string resolvedHashName = hashName;

            // The prefix check is ordinal and case-sensitive, so a name already qualified with
            // this assembly's simple name is not prefixed twice.
            if (!resolvedHashName.StartsWith(assemblyName, StringComparison.Ordinal))
                resolvedHashName = string.Concat(assemblyName, EmbeddedResourceLoader.GetString(69), hashName);

            try
            {
                // Passing true makes an unknown type throw TypeLoadException, which leads to the
                // framework lookup below. A type that is not a
                // System.Security.Cryptography.HashAlgorithm fails the cast instead. Other
                // exceptions, such as a missing parameterless constructor, propagate.
                return (System.Security.Cryptography.HashAlgorithm)Activator.CreateInstance(Type.GetType(resolvedHashName, true));
            }
            catch (global::System.TypeLoadException)
            {
                try
                {
                    // This uses the caller's original, unprefixed name, so framework algorithm
                    // names resolve here.
                    return System.Security.Cryptography.HashAlgorithm.Create(hashName);
                }
                catch (InvalidCastException)
                {
                    return FallbackHashHolder.Fallback;
                }
            }
            catch (InvalidCastException)
            {
                // Returns whatever FallbackHashHolder.Fallback holds at call time; nothing in this
                // method assigns it.
                return FallbackHashHolder.Fallback;
            }
        }

        #endregion
    }
}

namespace CydaRen.Checksums
{
    /// <summary>
    /// Holds a set of Fletcher parameters.
    /// </summary>
    internal sealed class FletcherParameterStore
    {
        internal static FletcherParameters Parameters;
    }

    /// <summary>
    /// Holds a set of CRC parameters.
    /// </summary>
    internal sealed class CrcParameterStore
    {
        internal static CrcParameters Parameters;
    }

    /// <summary>
    /// Holds the hash algorithm returned when the requested one cannot be created.
    /// </summary>
    internal sealed class FallbackHashHolder
    {
        internal static System.Security.Cryptography.HashAlgorithm Fallback;
    }

    /// <summary>
    /// Holds a reference to an assembly.
    /// </summary>
    internal sealed class AssemblyHolder
    {
        internal static System.Reflection.Assembly LoadedAssembly;
    }

    /// <summary>
    /// Holds the hash returned when no supported hash size applies.
    /// </summary>
    internal sealed class EmptyHashHolder
    {
        internal static byte[] EmptyBytes;
    }
}
