/*
 * Shared background colour of the system view window, a dark grey.
 */
using System.Drawing;

namespace PodConstWinForms
{
	public static class PodConstWinForms
	{
		public static readonly Color ColourSystemViewWindowBackground = Color.FromArgb(64, 64, 64);
	}
}
