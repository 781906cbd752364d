/*
 * Platform alert dialog: set up with a message receiver name, show with up to three buttons, check
 * visibility, then hide.
 */
namespace MelriLor.Core.Platform
{
	public interface IAlertViewPlatform
	{
		void Initialise(string messageReceiver);
		void Show(string title, 
				  string message, 
				  string button0, 
				  string button1, 
				  string button2,
				  bool displayAlways);
		
		bool IsVisible();
		
		void Hide();
	}
}
