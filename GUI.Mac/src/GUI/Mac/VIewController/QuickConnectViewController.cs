/*
 * Shows up to three quick-connect cities on flag buttons, with a ring view marking the selected
 * one. A single click moves the selection, a double click raises CitySelected with that button's
 * city, and the connect button raises it for the selected index when a city is in that slot.
 * AwakeFromNib wires the clicks, creates the ring, fills the buttons and refills them whenever
 * QuickConnectsUpdated fires. PrepareLayout then selects the first flag, so it must run after
 * AwakeFromNib has created the ring.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;
using AppKit;
using VPNShared;
using CoreGraphics;
using Utilizr;
using Util;
using Util.Mac;
using GUI.Mac.View;
using XIB;

namespace GUI.Mac.VIewController
{
    

    [Register("QuickConnectViewController")]
    public class QuickConnectViewController : NSViewController, IViewControllerDisplayer
    {
        /// <summary>
        /// Guards ListenForFlagClicks so its handlers are attached at most once, even if it is
        /// called again.
        /// </summary>
        private bool _flagsRegistered;

        /// <summary>
        /// Cities in flag order: index i belongs to OrderedFlagButtons[i] and to Selection i.
        /// </summary>
        private List<VPNCity> _quickConnects = new List<VPNCity>();

        #region Constructors

        // Called when created from unmanaged code
        public QuickConnectViewController(IntPtr handle)
            : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public QuickConnectViewController(NSCoder coder)
            : base(coder)
        {
            Initialize();
        }

        // Call to load from the XIB/NIB file
        public QuickConnectViewController()
            : base("QuickConnectView", NSBundle.MainBundle)
        {
            Initialize();
        }

        #endregion

        [Outlet]
        NSTextField welcomeLabel { get; set; }

        [Outlet]
        NSTextField clickSomewhereLabel { get; set; }

        [Outlet]
        global::View.FlagButton flagOne { get; set; }

        [Outlet]
        global::View.FlagButton flagTwo { get; set; }

        [Outlet]
        global::View.FlagButton flagThree { get; set; }

        [Outlet]
        NSTextField allLocationsLabel { get; set; }

        [Outlet]
        NSImageView brandLogo { get; set; }

        [Outlet]
        global::View.ConnectButton connectButton { get; set; }

        public event EventHandler<VPNCity> CitySelected;

        //strongly typed view accessor
        public new QuickConnectView View
        {
            get
            {
                return (QuickConnectView)base.View;
            }
        }

        /// <summary>
        /// Fixed order flagOne, flagTwo, flagThree; indexes into this array match _quickConnects
        /// and Selection.
        /// </summary>
        private global::View.FlagButton[] OrderedFlagButtons { get { return new[] { flagOne, flagTwo, flagThree }; } }

        private void Initialize()
        {
            _flagsRegistered = false;
        }

        public void PrepareLayout()
        {
            Selection = 0;
        }

        public void PrepareToRemoveLayout()
        {
            
        }

        private void ListenForFlagClicks()
        {
            if (_flagsRegistered)
                return;

            for (int i = 0; i <  OrderedFlagButtons.Length; i++)
            {
                // A for loop shares one i across all iterations, so each handler captures its own
                // copy; without it every handler would see i == 3 after the loop.
                var loopLocal = i;
                var button = OrderedFlagButtons[i];
                button.Clicked += (s, e) =>
                {
                    Selection = loopLocal;
                };

                button.DoubleClicked += (s, e) => 
                {
                    // The button's City is read at click time, so a double click follows the
                    // latest ReloadQuickConnects.
                    OnCitySelected(OrderedFlagButtons[loopLocal].City);
                };
            }

            _flagsRegistered = true;
        }

        NSView _selectionView;

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            ListenForFlagClicks();

            _selectionView = new NSView();
            // Inset with -2 grows the rect by 2 points on each side. For example, a 40 by 40 flag
            // gets a 44 by 44 ring, and a corner radius of half the height, 22, makes it round.
            _selectionView.Frame = flagOne.Frame.Inset(-2,-2);
            _selectionView.WantsLayer = true;
            _selectionView.AutoresizingMask = NSViewResizingMask.HeightSizable | NSViewResizingMask.WidthSizable;
            _selectionView.Layer.BackgroundColor = NSColor.White.CGColor;
            _selectionView.Layer.BorderWidth = 2;
            _selectionView.Layer.BorderColor = NSColor.White.CGColor;
            var shadow = new NSShadow();
            shadow.ShadowColor = NSColor.Clear.FromHex("#369af5");
            shadow.ShadowOffset = CGSize.Empty;
            shadow.ShadowBlurRadius = 3;
            _selectionView.Shadow = shadow;
            _selectionView.Layer.CornerRadius = _selectionView.Frame.Height / 2;
            // Added below the view's other subviews, so the ring draws behind the flags.
            View.AddSubview(_selectionView, NSWindowOrderingMode.Below, null);

            connectButton.Clicked += (sender, e) =>
            {
                // Does nothing when no city fills the selected slot, as when ReloadQuickConnects
                // returned before filling any.
                if (_selectedIndex < _quickConnects.Count)
                    OnCitySelected(_quickConnects[_selectedIndex]);
            };

            ReloadQuickConnects();

            Loadable<VPNShared.Servers.QuickConnects>.Instance.QuickConnectsUpdated += (object sender, EventArgs args) => 
            {
                try
                {
                    // Exceptions from a reload triggered by QuickConnectsUpdated are discarded.
                    ReloadQuickConnects();
                }
                catch (Exception)
                {
                }
            };
        }

        private int _selectedIndex;
        private int Selection
        {
            get
            {
                return _selectedIndex;
            }
            set 
            { 
                // The value must be 0 to 2 to index OrderedFlagButtons; the ring moves to the
                // chosen button, and its radius is recomputed from the new frame.
                _selectedIndex = value;
            
                var button = OrderedFlagButtons[_selectedIndex];
                _selectionView.Frame = button.Frame.Inset(-2,-2);
                _selectionView.Layer.CornerRadius = _selectionView.Frame.Height / 2;
            }
        }

        private void ReloadQuickConnects()
        {
            var cities = Loadable<ServerList>.Instance.Cities.ToList();
            // With no server cities the method returns early, and the buttons keep their previous
            // cities.
            if (cities == null || cities.Count == 0) return;

            var newQuickConnects = Loadable<VPNShared.Servers.QuickConnects>.Instance.QuickConnectCities.Take(3).ToList();

            // At most three quick connects are used. If fewer come back, the gap is filled with
            // server-list cities not already chosen, in list order; for example, a single quick
            // connect gets the first two other cities added.
            if (newQuickConnects?.Count < 3)
            {
                Utilizr.Logging.Log.Warning("QUICK_CONNECTS", "Not enough quick connects in list, adding some randoms :S");
                newQuickConnects.AddRange(cities.Where(i => !newQuickConnects.Contains(i)).Take(3 - newQuickConnects.Count).ToList());
            }

            _quickConnects.Clear();
            _quickConnects.AddRange(newQuickConnects);

            // Only as many buttons as there are cities get a new City.
            for (int i = 0; i < _quickConnects.Count; i++)
            {
                var button = OrderedFlagButtons[i];
                button.City = _quickConnects[i];
            }
        }

        /// <summary>
        /// Raises CitySelected, or does nothing when there are no subscribers.
        /// </summary>
        protected virtual void OnCitySelected(VPNCity city)
        {
            if (this.CitySelected != null)
                this.CitySelected(this, city);
        }

        void ReleaseDesignerOutlets()
        {
            if (allLocationsLabel != null)
            {
                allLocationsLabel.Dispose();
                allLocationsLabel = null;
            }

            if (brandLogo != null)
            {
                brandLogo.Dispose();
                brandLogo = null;
            }

            if (clickSomewhereLabel != null)
            {
                clickSomewhereLabel.Dispose();
                clickSomewhereLabel = null;
            }

            if (connectButton != null)
            {
                connectButton.Dispose();
                connectButton = null;
            }

            if (flagOne != null)
            {
                flagOne.Dispose();
                flagOne = null;
            }

            if (flagThree != null)
            {
                flagThree.Dispose();
                flagThree = null;
            }

            if (flagTwo != null)
            {
                flagTwo.Dispose();
                flagTwo = null;
            }

            if (welcomeLabel != null)
            {
                welcomeLabel.Dispose();
                welcomeLabel = null;
            }
        }

    }
}
