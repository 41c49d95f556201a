/*
 * Base class for edit views that follow one points system and its parent season's games. Setting
 * PointsSystem moves the event handlers from the old system to the new one and refreshes
 * _seasonGames. Subclasses override the virtual handlers to react to edits or game changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using BrameVan.BlindsAreUp.Features.GameHistory.Models;
using BrameVan.BlindsAreUp.Features.League.Data;
using XLib.Views;
using XLib;

namespace BrameVan.BlindsAreUp.Features.League.Views.PointsSystem;

public abstract class PointsBaseEditView : XTableLayoutView
{
  protected PointsSystemData _pointsSystem;
  protected IReadOnlyList<GameHistoryData> _seasonGames;

  public PointsSystemData PointsSystem { get => Get<PointsSystemData>(); set => Set(value); }

  public PointsBaseEditView()
  {
    Bind(nameof(PointsSystem), OnPointsSystemChanged);
  }

  /// <summary>
  /// Handlers on the previous system are removed first, so a replaced system's season no longer
  /// calls back into this view.
  /// </summary>
  protected virtual void OnPointsSystemChanged()
  {
    if (_pointsSystem != null)
    {
      _pointsSystem.ParentSeason.Games.CollectionChanged -= OnSeasonGamesChanged;
      _pointsSystem.PropertyChanged -= OnPointsSystemPropertyChanged;
    }

    _pointsSystem = PointsSystem;
    // _seasonGames is null when no system or no parent season is set.
    _seasonGames = _pointsSystem?.ParentSeason?.Games.SafeCopy();

    if (_pointsSystem != null)
    {
      _pointsSystem.ParentSeason.Games.CollectionChanged += OnSeasonGamesChanged;
      _pointsSystem.PropertyChanged += OnPointsSystemPropertyChanged;
    }
  }

  protected virtual void OnPointsSystemPropertyChanged(object sender, PropertyChangedEventArgs e)
  {
  }

  /// <summary>
  /// Subclasses overriding this should call base so that _seasonGames matches the season's current
  /// games.
  /// </summary>
  protected virtual void OnSeasonGamesChanged(object sender, EventArgs args)
  {
    _seasonGames = _pointsSystem?.ParentSeason?.Games.SafeCopy();
  }
}
