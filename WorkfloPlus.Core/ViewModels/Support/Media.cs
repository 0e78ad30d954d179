using System;

namespace WorkfloPlus.Core.ViewModels.Support
{
	/// <summary>
	/// Different types of media we support, as flags. 
	/// </summary>
	[Flags]
	public enum Media
	{
		/// <summary>
		/// The values are powers of two so they can be combined, for example Photo | Audio = 5.
		/// None is 0 and must stay 0 for flag checks to work.
		/// </summary>
		None = 0,
		Photo = 1,
		Video = 2,
		Audio = 4,
	}
}
