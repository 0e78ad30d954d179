// Strongly typed access to SelectionList.resx, embedded as "WorkfloPlus.Core.LocalizationStrings.SelectionList.resources".
namespace WorkfloPlus.Core.LocalizationStrings.SelectionList
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class SelectionList
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal SelectionList()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("WorkfloPlus.Core.LocalizationStrings.SelectionList", typeof(SelectionList).Assembly);
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        public static string SelectOther => ResourceManager.GetString("SelectOther", resourceCulture);
        public static string SelectOtherHint => ResourceManager.GetString("SelectOtherHint", resourceCulture);
        public static string SelectOtherMessage => ResourceManager.GetString("SelectOtherMessage", resourceCulture);
        public static string Title => ResourceManager.GetString("Title", resourceCulture);
    }
}
