/*
 * Contract for objects exposing a View plus hooks to prepare its layout and its removal.
 */
using AppKit;

namespace Util
{
	public interface IViewControllerDisplayer
	{
		void PrepareLayout();
		void PrepareToRemoveLayout();
		NSView View { get; }
	}
}
