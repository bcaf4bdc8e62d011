// Part of the AppKit stand-in: the user at a terminal in place of mouse and keyboard. While NSApplication.Main
// runs, standard input takes one command a line: show, click NAME, doubleclick NAME, type NAME TEXT, quit.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Foundation;

namespace AppKit
{
	public static class StandInConsole
	{
		internal static void Start()
		{
			var reader = new Thread(() =>
			{
				string line;
				while ((line = Console.In.ReadLine()) != null)
				{
					if (line.Trim().Length == 0)
						continue;
					var command = line;
					MainLoop.Post(() => Console.Write(Execute(command)));
				}
			}) { IsBackground = true, Name = "stdin" };
			reader.Start();
		}

		// runs one command (on the main thread when a loop runs) and returns what it prints
		public static string Execute(string command)
		{
			string output = null;
			MainLoop.Invoke(() =>
			{
				try { output = Run(command.Trim()); }
				catch (Exception ex) { output = "error: " + (ex.InnerException ?? ex).Message + "\n"; }
			}, true);
			return output;
		}

		static string Run(string command)
		{
			var space = command.IndexOf(' ');
			var verb = space < 0 ? command : command.Substring(0, space);
			var rest = space < 0 ? string.Empty : command.Substring(space + 1).Trim();
			switch (verb)
			{
				case "show":
					return Show();
				case "click":
				case "doubleclick":
					var view = Find(rest);
					// Sends down and up with click count 1 and, for doubleclick, again with count
					// 2, as AppKit numbers the events of a double click, but with no hit testing:
					// the events go straight to the view found by name.
					for (int count = 1; count <= (verb == "click" ? 1 : 2); count++)
					{
						view.MouseDown(new NSEvent(NSEventType.LeftMouseDown, count, view));
						view.MouseUp(new NSEvent(NSEventType.LeftMouseUp, count, view));
					}
					return verb + "ed " + rest + "\n";
				case "type":
					string name, text;
					if (rest.StartsWith("\""))
					{
						var end = rest.IndexOf('"', 1);
						name = rest.Substring(1, end - 1);
						text = rest.Substring(end + 1).TrimStart();
					}
					else
					{
						var split = rest.IndexOf(' ');
						name = split < 0 ? rest : rest.Substring(0, split);
						text = split < 0 ? string.Empty : rest.Substring(split + 1);
					}
					var target = Find(name);
					if (target is NSPopUpButton popUp)
						popUp.Choose(text);
					else if (target is NSTextField field && field.Editable && field.Enabled)
						field.Type(text);
					else
						throw new InvalidOperationException(name + " is not an editable text field or a pop-up button");
					return "typed into " + name + "\n";
				case "quit":
					NSApplication.SharedApplication.Terminate(null);
					return "quit\n";
				default:
					return "commands: show | click NAME | doubleclick NAME | type NAME TEXT | quit\n";
			}
		}

		static NSWindow Window =>
			NSApplication.SharedApplication.KeyWindow ?? NSApplication.SharedApplication.Windows.LastOrDefault(w => w.IsVisible)
			?? throw new InvalidOperationException("no window is shown");

		static IEnumerable<NSView> Visible(NSView view)
		{
			if (view.Hidden)
				yield break;
			yield return view;
			foreach (var sub in view.Subviews)
				foreach (var v in Visible(sub))
					yield return v;
		}

		internal static string Text(NSView view)
		{
			switch (view)
			{
				case NSButton b: return string.IsNullOrEmpty(b.Title) ? b.Image?.Name : b.Title;
				case NSImageView i: return i.Image?.Name;
				case NSControl c: return c.StringValue;
				case NSBox x: return x.Title;
				default: return null;
			}
		}

		// a visible view of the key window by outlet name, else by its text
		static NSView Find(string name)
		{
			var views = Visible(Window.ContentView).ToList();
			return views.FirstOrDefault(v => v.OutletName == name)
				?? views.FirstOrDefault(v => Text(v) == name)
				?? views.FirstOrDefault(v => string.Equals(Text(v), name, StringComparison.OrdinalIgnoreCase))
				?? throw new InvalidOperationException("no visible view named '" + name + "' in " + Window.Name);
		}

		static string Show()
		{
			var window = Window;
			var output = new StringBuilder("window: " + window.Name + "\n");
			void Print(NSView view, int depth)
			{
				output.Append(new string(' ', depth * 2)).Append(view.GetType().Name);
				if (view.OutletName != null)
					output.Append(" ").Append(view.OutletName);
				var text = Text(view);
				if (!string.IsNullOrEmpty(text))
					output.Append(" \"").Append(text).Append('"');
				if (view is NSControl control && !control.Enabled)
					output.Append(" disabled");
				if (view.Hidden)
				{
					output.Append(" hidden\n");
					return;
				}
				output.Append('\n');
				foreach (var sub in view.Subviews)
					Print(sub, depth + 1);
			}
			Print(window.ContentView, 1);
			return output.ToString();
		}
	}
}
