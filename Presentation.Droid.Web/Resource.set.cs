#pragma warning disable 1591

namespace Presentation.Droid.Web
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public class Resource
	{
		static Resource()
		{
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}

		public Resource() : base()
		{
		}

		public class Attribute
		{
			static Attribute()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Attribute() : base()
			{
			}
		}

		public class String
		{
			// aapt resource value: 0x7f010000
			public static int library_name = 2130771968;

			static String()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private String() : base()
			{
			}
		}
	}
}
#pragma warning restore 1591
