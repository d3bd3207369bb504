using Java.Lang;

// ReSharper disable all

namespace Core.Logging
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute ("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	[global::System.Runtime.CompilerServices.CompilerGenerated]
	public partial class Resource : _Microsoft.Android.Resource.Designer.Resource
	{
		public Resource()
		{
		}
	}
}
