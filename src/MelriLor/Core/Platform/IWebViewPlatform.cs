/*
 * Disposable platform web view that loads a URI, shows, hides and toggles scrolling.
 */
using System;

namespace MelriLor.Core.Platform
{
	internal interface IWebViewPlatform : IDisposable
	{
		void Show();
		void Hide();
		void Load(Uri url);
		void ScrollEnabled(bool enabled);
	}
}
