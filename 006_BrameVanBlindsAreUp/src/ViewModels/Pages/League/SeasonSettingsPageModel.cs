/*
 * Page model for editing one season's name and points system. Setting Season loads the title,
 * editable name, current-season flag and points system, and moves the points-system change
 * subscription to the new season. Name edits and points-system changes are written back and
 * trigger a delayed save of the league and its seasons. The _loading flag stops values assigned
 * during a load from being written back as if the user had edited them.
 */
using System;
using System.ComponentModel;
using BrameVan.BlindsAreUp.Features.League.Data;
using BrameVan.BlindsAreUp.Features.League.Models;
using BrameVan.BlindsAreUp.ViewModels.Pages;
using BrameVan.BlindsAreUp.Features.Seating.Models;
using BrameVan.BlindsAreUp.Models;
using XLib;

namespace BrameVan.BlindsAreUp.ViewModels.Pages.League
{
	public class SeasonSettingsPageModel : BasePageModel
	{
        #region Private fields

        private LeagueManager _LeagueManager;
        /// <summary>
        /// True while OnSeasonChanged assigns properties or a name is being written back.
        /// </summary>
        bool _loading;
        /// <summary>
        /// The points system currently subscribed to, kept so it can be unsubscribed when Season
        /// changes.
        /// </summary>
        PointsSystemData _pointsSystem;

        #endregion // Private fields

        #region Constructor

        public SeasonSettingsPageModel(XPagesViewModel i_PagesModel) : base()
        {
            _LeagueManager = i_PagesModel.LeagueManager;

            // Each handler runs when the named property changes.
            Bind("Season", OnSeasonChanged);
            Bind("EditSeasonName", OnEditSeasonNameChanged);

            this.Season = null; 
        }

        #endregion // Constructor

        #region Public properties

        // The season to edit
        public SeasonData Season
        {
            get { return Get((SeasonData)null); }
            set { Set(value); }
        }

        public string PageTitle
        {
            get { return GetString(); }
            set { Set(value); }
        }

        // Text of season name to edit
        public string EditSeasonName
        {
            get { return GetString(); }
            set { Set(value); }
        }

        public bool IsCurrentSeason
        {
            get { return GetBool(); }
            private set { Set(value); }
        }

        public PointsSystemData PointsSystem
        {
            get { return Get((PointsSystemData)null); }
            set { Set(value); }
        }

        #endregion // Public properties

        #region Event handlers

        private void OnSeasonChanged()
        {
            // XLog.Assert returns the condition, so Season changing during a load is logged and
            // ignored.
            if (!XLog.Assert(!_loading)) return;

            _loading = true;

            // Unsubscribe first so edits to the previous season's points system no longer save.
            if (_pointsSystem != null)
            {
                _pointsSystem.PropertyChanged -= _pointsSystem_PropertyChanged;
            }

            if (Season == null)
            {
                PageTitle = "Season Settings";
                // _loading is true here, so the name handler skips this assignment.
                EditSeasonName = "";
                IsCurrentSeason = false;
                PointsSystem = null;
            }
            else
            {
                PageTitle = "Season Settings: " + Season.SeasonName;
                // A blank name shows as, e.g., "Season 7" for SeasonId 7.
                EditSeasonName = string.IsNullOrWhiteSpace(Season.SeasonName) ? $"Season {Season.SeasonId}" : Season.SeasonName;
                IsCurrentSeason = Season.GetIsCurrentSeason();
                PointsSystem = Season.PointsSystem;
            }

            _pointsSystem = PointsSystem;
            
            if (_pointsSystem != null)
            {
                _pointsSystem.PropertyChanged += _pointsSystem_PropertyChanged;
            }

            _loading = false;
        }

        // EditSeasonName property has changed - save it to the season object
        void OnEditSeasonNameChanged()
        {
            // Ignores the assignments made by OnSeasonChanged.
            if (_loading) return;

			string ls_SeasonName = this.EditSeasonName?.Trim();
            // A blank or all-space name is stored as "Season {SeasonId}", while the edit box keeps
            // the blank text.
            if (string.IsNullOrWhiteSpace(ls_SeasonName))
			{
				ls_SeasonName = $"Season {this.Season.SeasonId}";
			}

            // Set so a change raised while the name is written back does not re-enter this
            // handler.
            _loading = true;

			this.Season.SeasonName = ls_SeasonName;
			this.PageTitle = "Set Up Season - " + ls_SeasonName;

			_loading = false;

			SaveSeasonDelayed();
		}

        private void _pointsSystem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change on the points system saves the season.
            SaveSeasonDelayed();
        }

        #endregion // Event handlers

        #region Private methods

        // Calls _LeagueManager.SaveCurrentLeagueAndSeasonsDelayed() if (Season != null).
        private void SaveSeasonDelayed()
		{
			// AssertNotNull logs and returns false when Season is null, so nothing is saved
			// without a season.
			if (!XLog.AssertNotNull(this.Season)) return;

			_LeagueManager.SaveCurrentLeagueAndSeasonsDelayed();
		}

		#endregion // Private methods

	}
}
