/*
 * Adapts one PublishSeasonData object to a card. It mirrors the data's properties into bindable
 * title, text, error and button-state properties, and forwards button clicks to delegates supplied
 * by the owner. When the bound data object changes, the handler moves from the old object's
 * PropertyChanged event to the new one, and every derived property is recomputed. Later change
 * events recompute only the properties that depend on the changed property name.
 */
using BrameVan.BlindsAreUp.Features.League.Data;
using XLib;

namespace BrameVan.BlindsAreUp.Features.PublishLeague.ViewModels;

public class PublishSeasonCardViewModel : XObject
{
    private PublishSeasonData? _publishSeasonData;

    /// <summary>
    /// Whoever hosts the card assigns these callbacks; each click handler logs and does nothing
    /// when its callback is null.
    /// </summary>
    public Func<PublishSeasonData, Task>? RequestNavigateToDetailsPage = null;
    public Func<PublishSeasonData, Task>? RequestPreview = null;
    public Func<PublishSeasonData, Task>? RequestPublish = null;
    public Func<PublishSeasonData, Task>? RequestUpdate = null;
    public Func<PublishSeasonData, Task>? RequestOpen = null;

    public PublishSeasonCardViewModel(PublishSeasonData? psd = null)
    {
        // The binding is registered before psd is assigned, so the initial assignment goes through
        // OnPublishSeasonDataChanged.
        Bind("PublishSeasonData", OnPublishSeasonDataChanged);

        if (psd != null)
            PublishSeasonData = psd;
    }

    // Bindable data...
    public PublishSeasonData? PublishSeasonData
    {
        // Get falls back to null when no value has been set.
        get => Get<PublishSeasonData?>(null);
        set => Set(value);
    }
    
    public string CardTitle { get => GetString(); private set => Set(value); }
    public string CardSubTitle { get => GetString(); private set => Set(value); }
    public string CardText { get => GetString(); private set => Set(value); }

    public bool SaveAsButtonVisible { get => GetBool(); private set => Set(value); }
    public bool UpdateButtonVisible { get => GetBool(); private set => Set(value); }
    public bool OpenButtonVisible { get => GetBool(); private set => Set(value); }
    
    public bool PreviewButtonEnabled { get => GetBool(); private set => Set(value); }
    public bool SaveAsButtonEnabled { get => GetBool(); private set => Set(value); }
    public bool UpdateButtonEnabled { get => GetBool(); private set => Set(value); }
    public bool OpenButtonEnabled { get => GetBool(); private set => Set(value); }

    public string PublishingError { get => GetString(); private set => Set(value); }

    public void Clear()
    {
        // Setting the data to null detaches the PropertyChanged handler through
        // OnPublishSeasonDataChanged.
        PublishSeasonData = null;
        RequestNavigateToDetailsPage = null;
        RequestPreview = null;
        RequestPublish = null;
        RequestOpen = null;
    }

    /// <summary>
    /// These handlers are async void because the card view calls them as plain actions.
    /// </summary>
    public async void OnNavigateToDetailsPageClicked()
    {
        if (!XLog.AssertNotNull(RequestNavigateToDetailsPage, nameof(RequestNavigateToDetailsPage),
                "OnNavigateToDetailsPageClicked"))
            return;

        await RequestNavigateToDetailsPage!(PublishSeasonData!);
    }

    public async void OnPreviewClicked()
    {
        if (!XLog.AssertNotNull(RequestPreview, nameof(RequestPreview),
                "OnPreviewClicked"))
            return;

        // Preview stays disabled while the request runs, so repeated clicks cannot start
        // overlapping previews.
        PreviewButtonEnabled = false;
        await RequestPreview!(PublishSeasonData!);
        PreviewButtonEnabled = true;
    }

    public async void OnPublishClicked()
    {
        if (!XLog.AssertNotNull(RequestPublish, nameof(RequestPublish),
                "OnPublishClicked"))
            return;

        await RequestPublish!(PublishSeasonData!);
    }

    public async void OnUpdateClicked()
    {
        if (!XLog.AssertNotNull(RequestUpdate, nameof(RequestUpdate),
                "OnUpdateClicked"))
            return;

        await RequestUpdate!(PublishSeasonData!);
    }

    public async void OnOpenClicked()
    {
        if (!XLog.AssertNotNull(RequestOpen, nameof(RequestOpen),
                "OnOpenClicked"))
            return;

        await RequestOpen!(PublishSeasonData!);
    }
    
    private void OnPublishSeasonDataChanged()
    {
        // Unsubscribing from the previous object stops its events from updating this card.
        if (_publishSeasonData != null)
            _publishSeasonData.PropertyChanged -= _publishSeasonData_PropertyChanged;

        _publishSeasonData = PublishSeasonData;

        if (_publishSeasonData != null)
            _publishSeasonData.PropertyChanged += _publishSeasonData_PropertyChanged;

        // A null event argument makes every block below run, which refreshes all card properties.
        _publishSeasonData_PropertyChanged(null, null);
    }

    private void _publishSeasonData_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs? e)
    {
        PublishSeasonData? _psd = _publishSeasonData;

        if (_psd == null)
        {
            // With no data, the click callbacks are dropped as well.
            Clear();
            return;
        }

        if (e == null || e.PropertyName == "DestinationFileName")
        {
            CardTitle = _psd!.DestinationFileName;
        }

        if (e == null || e.PropertyName == "PublishSeasonFileType")
        {
            CardSubTitle = _psd!.GetFileTypeFriendlyName();
        }

        if (e == null || e.PropertyName == "IsPublishing" || e.PropertyName == "DestinationFilePath" || e.PropertyName == "LastPublished")
        {
            bool isPublishing = _psd!.IsPublishing;
            // DateTime.MinValue marks a season that has never been published.
            bool lastPublishedSet = _psd!.LastPublished != DateTime.MinValue;

            // For example, IsPublishing set to true gives "Publishing..." whatever the date.
            // Otherwise a MinValue date gives "Not yet published", and any other date shows the
            // friendly storage name (or the raw path) followed by the date and time.
            if (isPublishing)
                CardText = "Publishing...\n";
            else if (!lastPublishedSet)
                CardText = "Not yet published\n";
            else
                CardText = $"Published to {XLib.IO.XStorageTypes.GetFriendlyName(_psd!.DestinationFilePath) ?? _psd!.DestinationFilePath}\n{_psd!.LastPublished.ToLongDateString()} {_psd!.LastPublished.ToShortTimeString()}";
        }

        if (e == null || e.PropertyName == "IsPublishing" || e.PropertyName == "LastPublished")
        {
            bool isPublishing = _psd!.IsPublishing;
            bool lastPublishedSet = _psd!.LastPublished != DateTime.MinValue;

            // Exactly one of Save As and Update is visible: Save As before the first publish,
            // Update afterwards.
            SaveAsButtonVisible = !lastPublishedSet;
            UpdateButtonVisible = lastPublishedSet;

            SaveAsButtonEnabled = !isPublishing;
            UpdateButtonEnabled = !isPublishing;
            // Open needs an existing published file and no publish in progress.
            OpenButtonEnabled = !isPublishing && lastPublishedSet;
        }

        if (e == null || e.PropertyName == "DestinationFileName" || e.PropertyName == "PublishSeasonFileType")
        {
            // Preview needs a file name that is not blank and a file type other than None.
            PreviewButtonEnabled = !string.IsNullOrWhiteSpace(_psd!.DestinationFileName) && _psd!.PublishSeasonFileType != PublishSeasonFileType.None;

            OpenButtonVisible = true;      // << Never want to re-layout when toggling the visibility...
        }

        if (e == null || e.PropertyName == "PublishingError")
        {
            // A null or empty error hides the message; otherwise the message gets a failure
            // prefix.
            if (String.IsNullOrEmpty(_psd!.PublishingError))
                PublishingError = null!;
            else
                PublishingError = "Failed to publish file:\n" + _psd!.PublishingError;
        }
    }
}
