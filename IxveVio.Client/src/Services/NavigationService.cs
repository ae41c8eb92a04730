/*
 * Drives what the main view shows. Navigate pushes the current page onto a back stack before
 * showing the new one, GoBack pops it, and Home clears the history. Pages that implement
 * IShownPage are told each time Navigate or GoBack shows them. Open maps navigation records to
 * view models as pages or modals; a voice start creates the session, begins connecting without
 * waiting, and shows the voice page at once.
 */
using IxveVio.Client.Models;
using IxveVio.Client.ViewModels;
using IxveVio.Client.ViewModels.Modals;

namespace IxveVio.Client.Services;

/// <summary>
/// Opens pages (with a way back) and modals in the main view, and the navigation-data records of
/// Models/.
/// </summary>
public sealed class NavigationService(MainViewModel main, AppServices services)
{
    private readonly Stack<object> _back = new();

    public object? Current => main.Content;

    public void Navigate(object page)
    {
        // The first page has nothing to push, so GoBack from it does nothing.
        if (main.Content is not null) _back.Push(main.Content);
        Show(page);
    }

    public void GoBack()
    {
        if (_back.TryPop(out var page)) Show(page);
    }

    private void Show(object page)
    {
        main.Content = page;
        (page as IShownPage)?.OnShown();
    }

    /// <summary>
    /// Starts over on a new Home page.
    /// </summary>
    public void Home()
    {
        _back.Clear();
        // Sets Content directly, so the new Home page gets no OnShown call.
        main.Content = new HomeViewModel(services);
    }

    public void PushModal(object modal, bool dismissable = true)
    {
        // A modal that cannot be dismissed, such as hotkey capture, has to be closed by code
        // through CloseModal.
        main.CanDismissModal = dismissable;
        main.ModalContent = modal;
        main.IsModalOpen = true;
    }

    public void CloseModal()
    {
        main.IsModalOpen = false;
        main.ModalContent = null;
    }

    public void Open(object data)
    {
        switch (data)
        {
            case SelectedServerNavigationData selected:
                Navigate(new SelectedServerViewModel(services, selected.Server));
                break;
            case EditServerNavigationData edit:
                Navigate(new EditServerViewModel(services, edit.Server));
                break;
            case VoiceStartNavigationData start:
                var session = new IxveVioService(services);
                // Not awaited: the voice page opens while the connection is still pending, and the
                // outcome arrives through the session's status.
                _ = session.ConnectAsync(start);
                Open(new VoiceNavigationData(session));
                break;
            case VoiceNavigationData voice:
                Navigate(new VoiceViewModel(services, voice.IxveVioService));
                break;
            case EntityDataSettingsNavigationData entity:
                PushModal(new EntityDataSettingsViewModel(entity.Entity));
                break;
            case HotKeyCaptureNavigationData hotKey:
                PushModal(new HotKeyCaptureViewModel(services, hotKey.HotKey), false);
                break;
        }
    }
}
