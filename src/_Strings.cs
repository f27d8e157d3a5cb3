using System.Reflection;
using System.Resources;
using System.Globalization;
using System.ComponentModel;
using System.CodeDom.Compiler;
using System.Diagnostics;

namespace CydaRen.Checksums
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0"), DebuggerNonUserCode]
    internal sealed class ResourceAccessor
    {
        #region Private Static Fields

        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        #endregion

        #region Internal Constructors

        internal ResourceAccessor()
        {

        }

        #endregion

        #region Internal Static Properties

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (ResourceAccessor.resourceMan == null)
                    ResourceAccessor.resourceMan = new ResourceManager(EmbeddedResourceLoader.GetString(2251), typeof(ResourceAccessor).Assembly);
                return ResourceAccessor.resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get
            {
                return ResourceAccessor.resourceCulture;
            }
            set
            {
                ResourceAccessor.resourceCulture = value;
            }
        }

        #endregion
    }
}
