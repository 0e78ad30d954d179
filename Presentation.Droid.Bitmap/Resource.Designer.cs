#pragma warning disable 1591

namespace Presentation.Droid.Bitmap {
	
	
	/// <summary>Gebruikersdeel voor resource-id's voor de gegenereerde klasse.</summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource {
		static Resource()
		{
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public Resource()
		{
		}
		
		public partial class Attribute
		{
			
			static Attribute()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			private Attribute()
			{
			}
		}
		
		public partial class String
		{
			
			// aapt resource value: 0x7f030000
			public static int library_name = 2130771968;
			static String()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			private String()
			{
			}
		}
	}
}
#pragma warning restore 1591
