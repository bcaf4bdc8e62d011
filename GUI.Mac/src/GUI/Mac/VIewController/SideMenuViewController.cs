/*
 * Builds the side menu's server lists. The first is a sectioned table of favourite, recent and all
 * cities. The second is a table of search matches that replaces it while the search field holds
 * text. Both adapters treat a single click as a selection, and a double click as a selection plus
 * a connection when the plan allows it. Any change to servers, favourites, recents or connection
 * state rebuilds both lists on the main thread. Header rows are null entries in the list, and
 * their titles live in a row-index map read by the nested delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;
using AppKit;
using Engine.Mac;
using VPNShared;
using Util;
using GUI.Mac.Util;
using GUI.Mac.View;

namespace GUI.Mac.VIewController
{
    [Register("SideMenuViewController")]
    public class SideMenuViewController : NSViewController
    {
        // row index -> section title of the header rows in the server table
        private readonly Dictionary<int, string> _headers = new Dictionary<int, string>();

        private ServerListAdapter _listAdapter;
        private ServerSearchListAdapter _searchAdapter;

        #region Constructors

        // Called when created from unmanaged code
        public SideMenuViewController(IntPtr handle)
            : base(handle)
        {
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public SideMenuViewController(NSCoder coder)
            : base(coder)
        {
        }

        // Call to load from the XIB/NIB file
        public SideMenuViewController()
            : base("SideMenuView", NSBundle.MainBundle)
        {
        }

        #endregion

        [Outlet]
        NSSearchField searchField { get; set; }

        [Outlet]
        NSTableView serverTable { get; set; }

        [Outlet]
        NSTableView searchTable { get; set; }

        public event EventHandler<VPNCity> CitySelected;

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            // The delegate gets a back reference to this controller so it can read the header map
            // while the table draws.
            _listAdapter = new ServerListAdapter(new SectionDelegate { Menu = this }, new ServerListAdapter.ServerTableViewDataSource());
            _searchAdapter = new ServerSearchListAdapter();

            foreach (var adapter in new[] { _listAdapter, _searchAdapter })
            {
                adapter.CityPicked += (sender, city) => OnCitySelected(city);
                adapter.CityDoubleClicked += (sender, city) =>
                {
                    OnCitySelected(city);
                    if (city.CanUseWithPlan)
                        ConnectionHelper.Connect(city);
                };
            }
            _listAdapter.UpdateList += (sender, e) => serverTable.ReloadData();
            _searchAdapter.UpdateList += (sender, e) => searchTable.ReloadData();
            _listAdapter.BindTable(serverTable);
            _searchAdapter.BindTable(searchTable);

            searchField.Changed += (sender, e) => Search();

            // One handler is shared by the sources whose events carry no extra argument; the
            // others need their own lambdas to match their signatures.
            EventHandler refresh = (sender, e) => RefreshAllMainThread();
            ServerList.Instance.Updated += refresh;
            Favourites.Instance.Updated += refresh;
            Favourites.Instance.CityAdded += (sender, city) => RefreshAllMainThread();
            Favourites.Instance.CityRemoved += (sender, city) => RefreshAllMainThread();
            Recents.Instance.RecentServersUpdated += refresh;
            // Connection changes redraw the rows because each server cell shows whether its city
            // is connected.
            VPNApp.AppState.VPNController.Connected += (sender, server, error) => RefreshAllMainThread();
            VPNApp.AppState.VPNController.Disconnected += (sender, server, error) => RefreshAllMainThread();
        }

        public void PrepareLayout()
        {
            RefreshAll();
        }

        public void RefreshAllMainThread()
        {
            InvokeOnMainThread(RefreshAll);
        }

        private void RefreshAll()
        {
            var sections = new[]
            {
                Tuple.Create(GetText.L._("Favourites"), Favourites.Instance.FavouriteCities),
                Tuple.Create(GetText.L._("Recent"), Recents.Instance.RecentCities),
                Tuple.Create(GetText.L._("All locations"), ServerList.Instance.Cities),
            };

            // a header row holds no city
            var rows = new List<VPNCity>();
            // Cleared before rebuilding so header indexes from the previous list cannot label city
            // rows.
            _headers.Clear();
            foreach (var section in sections)
            {
                var cities = section.Item2.ToList();
                // Empty sections get no header row at all.
                if (cities.Count == 0)
                    continue;

                // The header index is the row count before the header is added. For example, 2
                // favourites and 0 recents put headers at rows 0 and 3, with all locations
                // starting at row 4.
                _headers[rows.Count] = section.Item1;
                rows.Add(null);
                rows.AddRange(cities);
            }

            _listAdapter.Update(rows);
            // Reruns the search so the search table also picks up the new data.
            Search();
        }

        private void Search()
        {
            var term = searchField.StringValue.Trim();
            // Exactly one table is visible: the sectioned list for an empty term, and the search
            // results otherwise.
            serverTable.Hidden = term.Length > 0;
            searchTable.Hidden = term.Length == 0;

            // An empty term clears the search results instead of matching every city.
            var matches = term.Length == 0
                ? new List<VPNCity>()
                : ServerList.Instance.Cities.Where(i => i.MeetsSearchCriteria(term)).ToList();
            _searchAdapter.Update(matches, term);
        }

        protected virtual void OnCitySelected(VPNCity city)
        {
            if (CitySelected != null)
                CitySelected(this, city);
        }

        class SectionDelegate : ServerListAdapter.ServerTableViewDelegate
        {
            internal SideMenuViewController Menu;

            public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
            {
                string title;
                // Rows missing from the header map are city rows and fall back to the base cell.
                if (!Menu._headers.TryGetValue((int)row, out title))
                    return base.GetViewForItem(tableView, tableColumn, row);

                // Header cells are made from the table's HeaderCell identifier; the cast yields
                // null if that view is of another type.
                var header = tableView.MakeView("HeaderCell", this) as HeaderCell;
                header.SetTitle(title);
                return header;
            }
        }

        void ReleaseDesignerOutlets()
        {
            if (searchField != null)
            {
                searchField.Dispose();
                searchField = null;
            }

            if (serverTable != null)
            {
                serverTable.Dispose();
                serverTable = null;
            }

            if (searchTable != null)
            {
                searchTable.Dispose();
                searchTable = null;
            }
        }
    }
}
