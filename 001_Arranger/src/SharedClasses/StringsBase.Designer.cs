using FloodedRenderEngine.Localization;
using System.Runtime.CompilerServices;
using FloodedRenderEngine.GameScreens.UI;

namespace SharedClasses
{
	#pragma warning disable 1591

	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	internal abstract class StringsBase
	{	
		private static global::System.Resources.ResourceManager resourceMan;
		
		private static global::System.Globalization.CultureInfo resourceCulture;

		private static global::System.Globalization.CultureInfo currentCulture;
		
		internal StringsBase() {
		}
		
		/// <summary>
		///   Returns the cached ResourceManager instance used by this class.
		/// </summary>
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Resources.ResourceManager ResourceManager {
			get {
				if (object.ReferenceEquals(resourceMan, null)) {
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Arranger.Localization.Strings", typeof(StringsBase).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}
		
		/// <summary>
		///   Overrides the current thread's CurrentUICulture property for all
		///   resource lookups using this strongly typed resource class.
		/// </summary>
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Globalization.CultureInfo Culture {
			get {
				return resourceCulture;
			}
			set {
				resourceCulture = value;
				currentCulture = null;
			}
		}

		public static global::System.Globalization.CultureInfo GetCurrentCulture()
		{
			if (object.ReferenceEquals(currentCulture, null))
				currentCulture = SetCurrentCulture();

			return currentCulture;
		}

		private static global::System.Globalization.CultureInfo SetCurrentCulture()
		{
			if (object.ReferenceEquals(currentCulture, null)) {
				if (object.ReferenceEquals(resourceCulture, null))
					resourceCulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
				currentCulture = resourceCulture;
			}

			return currentCulture;
		}

		internal static string Get(string textName)
		{
			if (object.ReferenceEquals(currentCulture, null))
				currentCulture = SetCurrentCulture();

			return ResourceManager.GetString(textName, currentCulture);
		}
	}
}
