/*
 * A version of the server list adapter for search results: it keeps the current search term and
 * builds search cells that highlight it.
 */
using VPNShared;
using System.Collections.Generic;
using GUI.Mac.View;
using AppKit;

namespace GUI.Mac.Util
{
	public class ServerSearchListAdapter : ServerListAdapter
	{
		#region Constructors

		public ServerSearchListAdapter () : base()
		{
		}

		#endregion
		public void Update(List<VPNCity> cities, string searchTerm)
		{
			// The term is stored before base.Update raises UpdateList, so cells built in response
			// already use it.
			_searchTerm = searchTerm;
			base.Update (cities);
		}

		private string _searchTerm;

        public override ServerCell GetCell(NSTableView v, VPNCity city)
        {
            var cell = v.MakeView("ServerSearchCell", this) as View.ServerSearchCell;
            cell.City = city;
            // SearchTerm is set after City because its setter highlights both the city and country
            // fields of the current city.
            cell.SearchTerm = _searchTerm;
            if (!cell.HasClickHandler) {
                cell.ServerCellClicked += (object sender, VPNCity e) => 
                {
                    OnCityPicked(e);
                    OnUpdateList();
                };
            }
            if (!cell.HasDoubleClickHandler) {
                cell.ServerCellDoubleClicked += (object sender, VPNCity e) => 
                {
                    Utilizr.Logging.Log.Info("ServerCellDoubleClicked");
                    OnCityDoubleClicked(e);
                    OnUpdateList();
                };
            }
            return cell;
		}
	}
}
