/*
 * Feeds a list of cities to an NSTableView through a nested data source and delegate, both of
 * which hold a back-reference to the adapter. The data source reports Cities.Count rows, and the
 * delegate asks GetCell for each row's view, which subclasses can override. Update replaces the
 * list and raises UpdateList; a cell click raises CityPicked or CityDoubleClicked and then
 * UpdateList.
 */
using System;

using Foundation;
using AppKit;
using System.Collections.Generic;
using VPNShared;

namespace GUI.Mac.Util
{
    public class ServerListAdapter : NSObject
    {
        internal ServerTableViewDelegate Del;
        internal ServerTableViewDataSource Dat;

        internal List<VPNCity> Cities = new List<VPNCity>();

        public ServerListAdapter(ServerTableViewDelegate deleg, ServerTableViewDataSource source)
        {
            this.Del = deleg;
            this.Dat = source;

            // Both helpers read Cities and call GetCell through this reference, so it must be set
            // before BindTable.
            Del.Controller = this;
            Dat.Controller = this;
        }

        public ServerListAdapter() : this(new ServerTableViewDelegate(), new ServerTableViewDataSource())
        {

        }

        public void BindTable(NSTableView table)
        {
            table.DataSource = this.Dat;
            table.Delegate = this.Del;

            // Reloading makes the table ask for the row count and the cells right away.
            table.ReloadData();
        }

        public virtual View.ServerCell GetCell(NSTableView v, VPNCity city)
        {
            // MakeView can return a reused cell, so City is set on every call, and handlers are
            // attached only when the cell has none, which avoids duplicates.
            var cell = v.MakeView("ServerCell", this) as View.ServerCell;
            cell.City = city;
            if (!cell.HasClickHandler) {
                cell.ServerCellClicked += (object sender, VPNCity e) => 
                {
                    OnCityPicked(e);
                    // UpdateList is raised with null arguments here and in Update, whereas
                    // OnUpdateList passes a new EventArgs.
                    UpdateList(this, null);
                };
            }
            if (!cell.HasDoubleClickHandler) {
                cell.ServerCellDoubleClicked += (object sender, VPNCity e) => 
                {
                    Utilizr.Logging.Log.Info("ServerCellDoubleClicked");
                    if (CityDoubleClicked != null)
                        CityDoubleClicked(this, e);
                    UpdateList(this, null);
                };
            }
            return cell;
        }

        protected virtual void OnCityDoubleClicked(VPNCity city)
        {
            if (this.CityDoubleClicked != null)
                this.CityDoubleClicked (this, city);
        }

        protected virtual void OnUpdateList()
        {
            if (this.UpdateList != null)
                this.UpdateList (this, new EventArgs());
        }

        protected virtual void OnCityPicked(VPNCity city)
        {
            if (this.CityPicked != null)
                this.CityPicked (this, city);
        }

        public event EventHandler<VPNCity> CityPicked;
        public event EventHandler UpdateList;

        public void Update(List<VPNCity> cities)
        {
            // The cities are copied into Cities, so later changes to the caller's list don't reach
            // the table.
            Cities.Clear();
            Cities.AddRange(cities);

            if (UpdateList != null)
                UpdateList(this, null);
        }

        public event EventHandler<VPNCity> CityDoubleClicked;

        public class ServerTableViewDataSource : NSTableViewDataSource
        {
            internal ServerListAdapter Controller;

            public override nint GetRowCount (NSTableView tableView)
            {
                return Controller.Cities.Count;
            }
        }

        public class ServerTableViewDelegate : NSTableViewDelegate
        {
            internal ServerListAdapter Controller;

            public override NSView GetViewForItem (NSTableView tableView, NSTableColumn tableColumn, nint row)
            {
                // The row index goes straight into Cities, so it must stay below Count, the number
                // GetRowCount reports.
                return this.Controller.GetCell (tableView, this.Controller.Cities [(int)row]);
            }
        }
    }


}
