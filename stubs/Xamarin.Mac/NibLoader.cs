// Stand-in for AppKit's nib loading: reads Interface Builder XML (<ResourcePath>/<name>.xib), creates each object
// (a customClass among the [Register] classes), sets its values, connects the outlets and sends AwakeFromNib.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	static class NibLoader
	{
		static readonly Dictionary<string, Type> elementClasses = new Dictionary<string, Type>
		{
			["window"] = typeof(NSWindow), ["view"] = typeof(NSView), ["customView"] = typeof(NSView), ["clipView"] = typeof(NSView),
			["textField"] = typeof(NSTextField), ["secureTextField"] = typeof(NSSecureTextField), ["searchField"] = typeof(NSSearchField),
			["button"] = typeof(NSButton), ["popUpButton"] = typeof(NSPopUpButton), ["imageView"] = typeof(NSImageView),
			["tableView"] = typeof(NSTableView), ["scrollView"] = typeof(NSScrollView), ["tableCellView"] = typeof(NSTableCellView),
			["box"] = typeof(NSBox), ["customObject"] = typeof(NSObject),
		};

		static readonly Dictionary<string, Type> registered = new Dictionary<string, Type>();

		// a class marked [Register(name)] in any loaded assembly (scanned again when a name is not known yet)
		static Type FindClass(string name)
		{
			lock (registered)
			{
				if (!registered.ContainsKey(name))
					foreach (var type in AppDomain.CurrentDomain.GetAssemblies().SelectMany(Types))
						if (type.GetCustomAttribute<RegisterAttribute>(false) is RegisterAttribute register)
							registered[register.Name ?? type.Name] = type;
				return registered.GetValueOrDefault(name);
			}
		}

		static IEnumerable<Type> Types(Assembly assembly)
		{
			try { return assembly.GetTypes(); }
			catch (ReflectionTypeLoadException ex) { return ex.Types.Where(t => t != null); }
		}

		// the first top-level view of the nib (a table cell nib); the owner is not sent AwakeFromNib again
		public static NSView LoadView(string nibName, NSObject owner) =>
			Load(nibName, owner, false).OfType<NSView>().FirstOrDefault() ?? throw new InvalidOperationException("nib '" + nibName + "' holds no view");

		// returns the nib's top-level objects
		public static List<NSObject> Load(string nibName, NSObject owner, bool awakeOwner = true)
		{
			var path = Path.Combine(NSBundle.MainBundle.ResourcePath, nibName + ".xib");
			if (!File.Exists(path))
				throw new FileNotFoundException("nib '" + nibName + "' not found: " + path, path);
			var nib = new Nib { Name = nibName, Owner = owner };
			var objects = XDocument.Load(path).Root.Element("objects") ?? throw new InvalidDataException("nib '" + nibName + "' has no <objects>");
			var topLevel = new List<NSObject>();
			foreach (var element in objects.Elements())
			{
				var id = (string)element.Attribute("id");
				// Placeholders of the xib: -2, File's Owner, takes the given owner and its
				// outlets; -3 is the application, whose connections are not read; -1, the first
				// responder, is skipped. Only outlets are connected here and never actions, unlike
				// Cocoa.
				if (id == "-2")
				{
					nib.Ids["-2"] = owner;
					nib.Connections.Add((owner, element));
				}
				else if (id == "-3")
					nib.Ids["-3"] = NSApplication.SharedApplication;
				else if (id != "-1")
					topLevel.Add(nib.Create(element));
			}
			nib.Connect();
			// Every created object gets AwakeFromNib in creation order, a parent before its
			// subviews, once all outlets are set; Cocoa promises no order among them.
			foreach (var created in nib.Created)
				created.AwakeFromNib();
			if (awakeOwner)
				owner?.AwakeFromNib();
			return topLevel;
		}

		class Nib
		{
			public string Name;
			public NSObject Owner;
			public readonly Dictionary<string, NSObject> Ids = new Dictionary<string, NSObject>();
			public readonly List<NSObject> Created = new List<NSObject>();
			public readonly List<(NSObject Source, XElement Element)> Connections = new List<(NSObject, XElement)>();

			static string Attr(XElement e, string name) => (string)e?.Attribute(name);

			static XElement Cell(XElement e) => e.Elements().FirstOrDefault(c => Attr(c, "key") == "cell");

			static CGRect Rect(XElement r) => new CGRect(Number(r, "x"), Number(r, "y"), Number(r, "width"), Number(r, "height"));

			static double Number(XElement e, string name) =>
				double.Parse(Attr(e, name) ?? "0", System.Globalization.CultureInfo.InvariantCulture);

			public NSObject Create(XElement element)
			{
				var kind = element.Name.LocalName;
				if (!elementClasses.TryGetValue(kind, out var type))
					throw new InvalidDataException("nib '" + Name + "': unknown element <" + kind + ">");
				var customClass = Attr(element, "customClass");
				if (customClass != null)
					type = FindClass(customClass) ?? throw new InvalidOperationException("nib '" + Name + "': class '" + customClass + "' is not among the [Register] classes");
				var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
				var handleConstructor = type.GetConstructor(flags, null, new[] { typeof(IntPtr) }, null);
				// As in Xamarin, a class with a handle constructor is built through it, but with
				// IntPtr.Zero, as there is no native object; otherwise the parameterless
				// constructor runs, private ones included.
				var obj = (NSObject)(handleConstructor != null ? handleConstructor.Invoke(new object[] { IntPtr.Zero }) : Activator.CreateInstance(type, true));
				var id = Attr(element, "id");
				if (id != null)
					Ids[id] = obj;
				Created.Add(obj);
				if (element.Element("connections") != null)
					Connections.Add((obj, element));
				if (obj is NSWindow window)
					SetUp(window, element);
				else if (obj is NSView view)
					SetUp(view, element, kind);
				return obj;
			}

			void SetUp(NSWindow window, XElement element)
			{
				window.Title = Attr(element, "title") ?? string.Empty;
				var rect = element.Elements("rect").FirstOrDefault(r => Attr(r, "key") == "contentRect");
				if (rect != null)
					window.SetFrame(Rect(rect), false);
				var content = element.Elements().FirstOrDefault(c => Attr(c, "key") == "contentView");
				if (content != null)
					window.ContentView = (NSView)Create(content);
			}

			void SetUp(NSView view, XElement element, string kind)
			{
				var rect = element.Elements("rect").FirstOrDefault(r => Attr(r, "key") == "frame");
				if (rect != null)
					view.Frame = Rect(rect);
				view.Hidden = Attr(element, "hidden") == "YES";
				view.WantsLayer = Attr(element, "wantsLayer") == "YES";
				view.ToolTip = Attr(element, "toolTip");
				view.Identifier = Attr(element, "identifier");
				var cell = Cell(element);
				var title = Attr(element, "title") ?? Attr(cell, "title");
				var image = Attr(element, "image") ?? Attr(cell, "image");
				switch (view)
				{
					case NSPopUpButton popUp:
						foreach (var item in element.Descendants("menuItem"))
							popUp.AddItem(Attr(item, "title"));
						break;
					case NSButton button:
						button.Title = title ?? string.Empty;
						button.Image = NSImage.ImageNamed(image);
						if (Attr(cell, "state") == "on")
							button.State = NSCellStateValue.On;
						if (Attr(cell, "type") == "check")
							button.SetButtonType(NSButtonType.Switch);
						else if (Attr(cell, "type") == "radio")
							button.SetButtonType(NSButtonType.Radio);
						break;
					case NSTextField field:
						field.StringValue = title ?? Attr(element, "stringValue") ?? string.Empty;
						field.PlaceholderString = Attr(element, "placeholderString") ?? Attr(cell, "placeholderString");
						field.Editable = kind != "textField" || Attr(cell, "editable") == "YES" || Attr(element, "editable") == "YES";
						break;
					case NSImageView imageView:
						imageView.Image = NSImage.ImageNamed(image);
						break;
					case NSBox box:
						box.Title = title ?? string.Empty;
						break;
					case NSTableView table:
						if (Attr(element, "rowHeight") != null)
							table.RowHeight = Number(element, "rowHeight");
						foreach (var column in element.Descendants("tableColumn"))
							table.AddColumn(new NSTableColumn(Attr(column, "identifier")));
						break;
				}
				// subviews; a scroll view's first view (also inside its clip view) becomes its document view
				var children = element.Elements("subviews").Elements()
					.Concat(element.Elements().Where(c => Attr(c, "key") == "documentView" || c.Name.LocalName == "clipView"))
					.Where(c => c.Name.LocalName != "scroller");
				if (view is NSScrollView)
					children = children.SelectMany(c => c.Name.LocalName == "clipView" ? c.Elements("subviews").Elements() : new[] { c });
				foreach (var child in children.ToList())
				{
					var sub = (NSView)Create(child);
					if (view is NSScrollView scroll && scroll.DocumentView == null)
						scroll.DocumentView = sub;
					else
						view.AddSubview(sub);
				}
			}

			public void Connect()
			{
				foreach (var (source, element) in Connections)
					foreach (var outlet in element.Elements("connections").Elements("outlet"))
					{
						var name = Attr(outlet, "property");
						var destinationId = Attr(outlet, "destination");
						if (!Ids.TryGetValue(destinationId ?? "", out var destination))
							throw new InvalidOperationException("nib '" + Name + "': outlet '" + name + "' points at the missing object '" + destinationId + "'");
						// Matches the property by name, exact case first and then any case, and
						// needs no [Outlet] attribute, where Cocoa sets the outlet by key-value
						// coding on the exact key that the registered class exposes.
						var property = FindOutlet(source.GetType(), name, StringComparison.Ordinal) ?? FindOutlet(source.GetType(), name, StringComparison.OrdinalIgnoreCase)
							?? throw new InvalidOperationException("nib '" + Name + "': " + source.GetType().Name + " has no outlet '" + name + "'");
						if (!property.PropertyType.IsInstanceOfType(destination))
							throw new InvalidOperationException("nib '" + Name + "': outlet '" + name + "' of " + source.GetType().Name + " is " + property.PropertyType.Name + ", not " + destination.GetType().Name);
						property.SetValue(source, destination);
						destination.OutletName = name;
					}
			}

			// a writable property of that name on the type or a base class, private ones included
			static PropertyInfo FindOutlet(Type type, string name, StringComparison comparison)
			{
				var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
				for (var t = type; t != null; t = t.BaseType)
				{
					var found = t.GetProperties(flags).FirstOrDefault(p => p.CanWrite && string.Equals(p.Name, name, comparison));
					if (found != null)
						return found;
				}
				return null;
			}
		}
	}
}
