/*
 * Drives the apiary pages of the app in-process: tests navigate with Shell, fill the entries and
 * editors found among a page's descendants, click buttons by their text, and assert on list rows,
 * map pins and ApiaryManager's apiaries. Data is created on the server through the client. Post
 * and Hive add it only when the name is missing, then refresh the manager. Settled is the common
 * wait: it waits until the manager is not refreshing and a condition holds, and most steps go
 * through it. The class also serves as the photo picker, feeding a four-byte photo one byte per
 * read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using HiveMonitoring;
using HiveMonitoring.Controls;
using HiveMonitoring.Managers;
using HiveMonitoring.Models;
using HiveMonitoring.Views;
using HiveServer.Client.Dtos;
using HiveServer.Client.Enums;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Maps;
using Xunit;

/// <summary>
/// xunit runs the tests of one collection one after another, so Shell navigation and
/// ApiaryManager.Instance state carry over from test to test.
/// </summary>
[Collection("App")]
public class ApiaryPagesTests : IPhotoPickerService
{
    /// <summary>
    /// The photo every pick returns; saved Image values are compared to these exact bytes.
    /// </summary>
    static readonly byte[] Photo = { 1, 2, 3, 4 };
    static ApiaryManager Manager => ApiaryManager.Instance;
    static Page Top => Shell.Current.CurrentPage;
    readonly AppFixture _fixture;

    public ApiaryPagesTests(AppFixture fixture)
    {
        _fixture = fixture;
        // Pages that ask DependencyService for a photo picker get this instance and so read Photo.
        DependencyService.RegisterSingleton<IPhotoPickerService>(this);
    }

    /// <summary>
    /// A fresh stream per call, so every pick starts at the first byte.
    /// </summary>
    public Task<Stream> GetImageStreamAsync() => Task.FromResult<Stream>(new TrickleStream(Photo));

    // Hands out one byte a read, as file and platform streams may return fewer bytes than asked.
    class TrickleStream : MemoryStream
    {
        public TrickleStream(byte[] data) : base(data) { }

        /// <summary>
        /// Capping count at 1 makes reading Photo take four one-byte reads before the final
        /// zero-byte read, so a caller that reads only once would get just the first byte.
        /// </summary>
        public override Task<int> ReadAsync(byte[] buffer, int offset, int count, System.Threading.CancellationToken token) =>
            base.ReadAsync(buffer, offset, Math.Min(count, 1), token);
    }

    [Fact]
    public async Task ApiariesAreListedCreatedWithLocationAndPhotoEditedAndDeleted()
    {
        await Shell.Current.GoToAsync("//apiaries");
        var list = (ApiariesPage)Top;
        // Settled(() => true) only waits for any running refresh to end.
        await Settled(() => true);
        // Posted straight to the server, so the list shows it only after a refresh.
        await ServerClientManager.Instance.Client.PostAsync("/api/apiary/", new ApiaryDto { ApiaryName = "Orchard" });
        ((IElementController)All<RefreshView>(list)[0]).SetValueFromRenderer(RefreshView.IsRefreshingProperty, true);
        await Settled(() => Rows(list).Any(a => a.ApiaryName == "Orchard") && !All<RefreshView>(list)[0].IsRefreshing);

        var edit = await Open<EditOrCreateApiary>(() => ((IMenuItemController)list.ToolbarItems[0]).Activate());
        // Entry 0 is the name, entry 1 the address and editor 0 the notes, as the assertion below
        // checks.
        All<Entry>(edit)[0].Text = "Meadow";
        All<Entry>(edit)[1].Text = "Hill road 1";
        All<Editor>(edit)[0].Text = "Sunny";
        Click(edit, "Pick location");
        var picker = All<LocationPicker>(edit)[0];
        // The picker's map appears later than the picker itself, so the test waits for it before
        // clicking.
        await AppFixture.Until(() => All<Map>(picker).Any());
        All<Map>(picker)[0].SendMapClicked(new Position(48.1, 17.1));
        Click(picker, "OK");
        // The image button picks a photo through GetImageStreamAsync.
        All<ImageButton>(edit)[0].SendClicked();
        await Save(edit, () => Rows(list).Any(a => a.ApiaryName == "Meadow"));
        var meadow = Rows(list).Single(a => a.ApiaryName == "Meadow");
        // Position equality compares doubles exactly, so the clicked point must come back
        // unchanged.
        Assert.Equal(("Hill road 1", "Sunny", new Position(48.1, 17.1)), (meadow.Address, meadow.Notes, meadow.Position));
        Assert.Equal(Photo, meadow.Image);

        // ApiaryTapped is non-public and is called by reflection, with the row as the tapped item.
        edit = await Open<EditOrCreateApiary>(() => Invoke(list, "ApiaryTapped", new ItemTappedEventArgs(null, meadow)));
        All<Entry>(edit)[1].Text = "Valley road 2";
        await Save(edit, () => Rows(list).Any(a => a.Address == "Valley road 2"));

        // Looks Meadow's row up again after the address edit instead of reusing the earlier one.
        edit = await Open<EditOrCreateApiary>(() => Invoke(list, "ApiaryTapped", new ItemTappedEventArgs(null, Rows(list).Single(a => a.ApiaryName == "Meadow"))));
        await Save(edit, () => Rows(list).All(a => a.ApiaryName != "Meadow"), "Delete");
    }

    [Fact]
    public async Task MapPinsPositionedApiariesOrOffersTheApiaryList()
    {
        // Only "Pinned" has coordinates, so it alone must get a pin.
        await Post(new ApiaryDto { ApiaryName = "Pinned", Lat = 45.5, Lng = 16.5 }, new ApiaryDto { ApiaryName = "Unpinned" });
        var page = new ApiariesMap();
        // The page is created without navigation; SendAppearing starts its loading.
        page.SendAppearing();
        await AppFixture.Until(() => All<Map>(page).Any());
        var pins = All<Map>(page)[0].Pins;
        // Counts every positioned apiary, so apiaries left by other tests must have pins too.
        Assert.Equal(Manager.Apiaries.Count(a => a.Position.HasValue), pins.Count);
        Assert.Contains(pins, p => p.Label == "Pinned" && p.Position == new Position(45.5, 16.5));
        Assert.DoesNotContain(pins, p => p.Label == "Unpinned");

        try
        {
            // Switches to a new random key, under which the manager then lists no apiaries.
            await ServerClientManager.Instance.ChangeApiKey(Guid.NewGuid().ToString(), true);
            await Settled(() => !Manager.Apiaries.Any());
            await Shell.Current.GoToAsync("//main");
            page = new ApiariesMap();
            page.SendAppearing();
            // StackLayout 0 is the offer shown when there is nothing to pin; it holds the "Go to
            // apiaries" button.
            Assert.True(All<StackLayout>(page)[0].IsVisible);
            Click(page, "Go to apiaries");
            await AppFixture.Until(() => Top is ApiariesPage);
            await Post(new ApiaryDto { ApiaryName = "Pinned later", Lat = 46.5, Lng = 17.5 });
            page.SendDisappearing();
            // Disappearing and appearing again makes the page reload, so the apiary posted
            // meanwhile gives it a map and the offer is hidden.
            page.SendAppearing();
            await AppFixture.Until(() => All<Map>(page).Any());
            Assert.False(All<StackLayout>(page)[0].IsVisible);
        }
        finally
        {
            // Restores the fixture's account even when an assertion fails, so later tests see
            // their own data.
            await AppFixture.SwitchAccount(_fixture.ApiKey);
            await Settled(() => true);
        }
    }

    [Fact]
    public async Task HivesAreListedByNameCreatedEditedAndDeleted()
    {
        var yard = (await Post(new ApiaryDto { ApiaryName = "Hive yard" }))[0];
        var page = new ApHivesPage(yard);
        await Shell.Current.Navigation.PushAsync(page);
        // Created in reverse order, so the assertion below checks that the list sorts by name.
        foreach (var name in new[] { "Bravo", "Alpha" })
        {
            var edit = await Open<EditOrCreateApHive>(() => ((IMenuItemController)page.ToolbarItems[0]).Activate());
            var entries = All<Entry>(edit);
            (entries[0].Text, entries[1].Text, entries[2].Text, entries[3].Text) = (name, "Langstroth", "Queen " + name, "3");
            All<DatePicker>(edit)[0].Date = new DateTime(2020, 5, 1);
            All<Picker>(edit)[0].SelectedItem = QueenColor.Red;
            All<Editor>(edit)[0].Text = "Calm";
            All<ImageButton>(edit)[0].SendClicked();
            await Save(edit, () => page.Hives.Any(h => h.Name == name));
        }
        Assert.Equal(new[] { "Alpha", "Bravo" }, page.Hives.Select(h => h.Name));
        var bravo = page.Hives[1];
        // QueenDob.Date compares only the day, dropping any time part.
        Assert.Equal(("Langstroth", "Queen Bravo", new DateTime(2020, 5, 1), QueenColor.Red, 3, "Calm"),
            (bravo.Type, bravo.QueenName, bravo.QueenDob.Date, bravo.QueenColor, bravo.Supers, bravo.Notes));
        Assert.Equal(Photo, bravo.Image);

        var editBravo = await Open<EditOrCreateApHive>(() => Invoke(page, "ListView_OnItemTapped", new ItemTappedEventArgs(null, bravo)));
        All<Entry>(editBravo)[1].Text = "Dadant";
        await Save(editBravo, () => page.Hives.Any(h => h.Type == "Dadant"));

        var editAlpha = await Open<EditOrCreateApHive>(() => Invoke(page, "ListView_OnItemTapped", new ItemTappedEventArgs(null, page.Hives[0])));
        await Save(editAlpha, () => page.Hives.Count == 1, "Delete");
        // Bravo stays listed because the popped page no longer follows the deleted apiary.
        await PopAndDelete($"/api/apiary/{yard.ApiaryDto.Id}");
        Assert.Equal("Bravo", page.Hives.Single().Name);
    }

    [Theory]
    [InlineData(typeof(InspectionsPage))]
    [InlineData(typeof(HarvestsPage))]
    [InlineData(typeof(TodosPage))]
    public async Task HiveRecordsAreListedNewestFirstCreatedEditedAndDeleted(Type pageType)
    {
        // Each page type gets an apiary named after itself, so the three cases keep separate
        // records.
        var page = (ContentPage)Activator.CreateInstance(pageType, await Hive(pageType.Name));
        await Shell.Current.Navigation.PushAsync(page);
        // Years are entered out of order (2020, 2022, 2021), so the order "new", "mid", "old"
        // shows sorting newest first.
        foreach (var (year, notes) in new[] { (2020, "old"), (2022, "new"), (2021, "mid") })
        {
            // Open waits for ContentPage, as each page type opens its own editor.
            var edit = await Open<ContentPage>(() => ((IMenuItemController)page.ToolbarItems[0]).Activate());
            All<DatePicker>(edit)[0].Date = new DateTime(year, 6, 1);
            All<Editor>(edit)[0].Text = notes;
            await Save(edit, () => Notes(page).Contains(notes));
        }
        Assert.Equal(new[] { "new", "mid", "old" }, Notes(page));

        // Row 2 is the 2020 record, last when sorted newest first.
        var editOld = await Open<ContentPage>(() => Invoke(page, "ListView_OnItemTapped", new ItemTappedEventArgs(null, Items(page)[2])));
        All<Editor>(editOld)[0].Text = "oldest";
        await Save(editOld, () => Notes(page).Contains("oldest"));

        var editNew = await Open<ContentPage>(() => Invoke(page, "ListView_OnItemTapped", new ItemTappedEventArgs(null, Items(page)[0])));
        // Row 0, the 2022 record, is deleted, leaving the 2021 and 2020 rows in that order.
        await Save(editNew, () => Notes(page).Length == 2, "Delete");
        Assert.Equal(new[] { "mid", "oldest" }, Notes(page));
    }

    [Theory]
    [InlineData(typeof(EditOrCreateApiary), " ", "Please fill out Name.")]
    [InlineData(typeof(EditOrCreateApiary), "Taken apiary", "Name must be unique.")]
    [InlineData(typeof(EditOrCreateApHive), "", "Please fill out Hive name.")]
    [InlineData(typeof(EditOrCreateApHive), "Taken hive", "Hive name must be unique.")]
    [InlineData(typeof(EditOrCreateTodo), " ", "Please fill out Notes.")]
    public async Task SaveNeedsRequiredAndUniqueFields(Type pageType, string value, string warning)
    {
        // Creates the names that the "Taken" cases collide with.
        var hive = await Hive("Taken apiary", "Taken hive");
        var apiaryId = Manager.Apiaries.Single(a => a.ApiaryName == "Taken apiary").ApiaryDto.Id;
        var before = Manager.Apiaries.Count;
        var alerts = new List<string>();
        // Collects the messages of alerts the pages raise; unsubscribing in finally keeps later
        // tests from adding to this list.
        MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (p, a) => alerts.Add(a.Message));
        try
        {
            var edit = await Open<ContentPage>(() => Shell.Current.Navigation.PushAsync((Page)Activator.CreateInstance(pageType,
                pageType == typeof(EditOrCreateApiary) ? new object[] { null }
                : new object[] { null, pageType == typeof(EditOrCreateTodo) ? hive.Id : apiaryId })));
            if (pageType == typeof(EditOrCreateTodo)) All<Editor>(edit)[0].Text = value;
            else All<Entry>(edit)[0].Text = value;
            Click(edit, "Save");
            await AppFixture.Until(() => alerts.Contains(warning));
            // The editor still on top after the warning shows the save was refused.
            Assert.Same(edit, Top);
            await Settled(() => true);
            Manager.RefreshCommand.Execute(null);
            await Settled(() => true);
            Assert.Equal(before, Manager.Apiaries.Count);
            var hives = Manager.Apiaries.Single(a => a.ApiaryName == "Taken apiary").ApiaryHives;
            Assert.Null(Assert.Single(hives).ApHive.HiveToDos?.FirstOrDefault());
            // Pops the editor so the next test starts from the page below it.
            await Shell.Current.Navigation.PopAsync();
        }
        finally
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
        }
    }

    /// <summary>
    /// Cases: "Rule apiary" checked with its own id is free but with another apiary's id taken;
    /// "Rule hive" checked with id -1 is taken but with its own id free; "Nowhere" is never taken.
    /// </summary>
    [Theory]
    [InlineData("Rule apiary", true, false, false)]
    [InlineData("Rule apiary", false, false, true)]
    [InlineData("Rule hive", false, true, true)]
    [InlineData("Rule hive", true, true, false)]
    [InlineData("Nowhere", false, true, false)]
    public async Task NameIsTakenOnlyByAnotherApiaryOrAnotherApiarysHive(string name, bool ownId, bool hive, bool taken)
    {
        await Hive("Rule apiary", "Rule hive");
        await Post(new ApiaryDto { ApiaryName = "Other rule apiary" });
        var apiary = Manager.Apiaries.Single(a => a.ApiaryName == (ownId ? "Rule apiary" : "Other rule apiary"));
        Assert.Equal(taken, hive
            ? Manager.ExistsHiveWithName(name, ownId ? apiary.ApiaryHives[0].ApHive.Id : -1)
            : Manager.ExistsApiaryWithName(name, apiary.ApiaryDto.Id));
    }

    /// <summary>
    /// Every wait goes through here, so no assertion runs while a refresh may still replace the
    /// data.
    /// </summary>
    static Task Settled(Func<bool> condition) => AppFixture.Until(() => !Manager.IsRefreshing && condition());

    // A popped page no longer follows the apiaries: deleting what it lists leaves its rows as they were.
    static async Task PopAndDelete(string path)
    {
        // Pops first so the page stops following the data before the delete.
        await Shell.Current.Navigation.PopAsync();
        await Settled(() => true);
        await ServerClientManager.Instance.Client.DeleteAsync(path);
        Manager.RefreshCommand.Execute(null);
        await Settled(() => true);
    }

    static async Task<ApiaryViewModel[]> Post(params ApiaryDto[] apiaries)
    {
        await Settled(() => true);
        // Skips names the manager already lists, so a rerun or a shared name does not post
        // duplicates.
        foreach (var a in apiaries.Where(a => Manager.Apiaries.All(m => m.ApiaryName != a.ApiaryName)))
            await ServerClientManager.Instance.Client.PostAsync("/api/apiary/", a);
        Manager.RefreshCommand.Execute(null);
        // Waits until every requested name is listed.
        await Settled(() => apiaries.All(a => Manager.Apiaries.Any(m => m.ApiaryName == a.ApiaryName)));
        // Gives one view model per argument, in argument order; with duplicate names the first
        // match is used.
        return apiaries.Select(a => Manager.Apiaries.First(m => m.ApiaryName == a.ApiaryName)).ToArray();
    }

    static async Task<ApHiveDto> Hive(string apiary, string name = "Hive")
    {
        var posted = (await Post(new ApiaryDto { ApiaryName = apiary }))[0];
        // An apiary that already has a hive gives back its first hive, whatever that hive is
        // named.
        if (posted.ApiaryHives?.Length > 0) return posted.ApiaryHives[0].ApHive;
        await ServerClientManager.Instance.Client.PostAsync($"/api/apiary-hive/{posted.ApiaryDto.Id}", new ApHiveDto { Name = name });
        Manager.RefreshCommand.Execute(null);
        // The wait needs the apiary to list at least one hive, not just to exist.
        await Settled(() => Manager.Apiaries.Any(a => a.ApiaryName == apiary && a.ApiaryHives?.Length > 0));
        return Manager.Apiaries.First(a => a.ApiaryName == apiary).ApiaryHives[0].ApHive;
    }

    static async Task<T> Open<T>(Action open) where T : Page
    {
        // Comparing with the previous top keeps a page that already matches T from being taken as
        // the new one.
        var before = Top;
        open();
        await AppFixture.Until(() => Top != before && Top is T);
        return (T)Top;
    }

    static async Task Save(Page edit, Func<bool> done, string button = "Save")
    {
        // Lets any refresh finish before clicking, then waits for the editor to close and the list
        // to show the change.
        await Settled(() => true);
        Click(edit, button);
        await Settled(() => Top != edit && done());
    }

    /// <summary>
    /// Searches the whole element tree; index-based lookups in the tests rely on the order
    /// Descendants yields.
    /// </summary>
    static T[] All<T>(Element e) => ((IElementController)e).Descendants().OfType<T>().ToArray();
    /// <summary>
    /// First throws when no button has that text.
    /// </summary>
    static void Click(Element e, string text) => All<Button>(e).First(b => b.Text == text).SendClicked();
    /// <summary>
    /// Calls a private (sender, args) handler with the page as sender; an unknown name makes
    /// GetMethod return null and Invoke fail.
    /// </summary>
    static void Invoke(object page, string handler, EventArgs e) =>
        page.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, new object[] { page, e });
    static IEnumerable<ApiaryViewModel> Rows(Page list) => (IEnumerable<ApiaryViewModel>)All<ListView>(list)[0].ItemsSource;
    /// <summary>
    /// Dynamic because the three record pages list different item types; Notes reads each item's
    /// Notes property at run time.
    /// </summary>
    static dynamic[] Items(Page list) => All<ListView>(list)[0].ItemsSource.Cast<dynamic>().ToArray();
    static string[] Notes(Page list) => Items(list).Select(i => (string)i.Notes).ToArray();
}
