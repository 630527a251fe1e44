using System.Globalization;
using System.Resources;
using Easy.Logger.Interfaces;
using MugenMvvmToolkit.Binding;
using MugenMvvmToolkit.Binding.Interfaces.Models;
using MugenMvvmToolkit.Models;
using QuaveRix.Models;
using QuaveRix.Services;
using QuaveRix.Services.Impl;
using QuaveRix.Views.Games;
using QuaveRix.Views.Main;
using QuaveRix.Views.Store;
using Xunit;

namespace QuaveRix.Tests
{
    public class LibraryAndSettingsTests : IDisposable
    {
        private readonly TestEnvironment env = new TestEnvironment();

        public void Dispose() => env.Dispose();

        [Fact]
        public void SettingsKeptAcrossInstances()
        {
            var logService = env.Get<ILogService>();
            var store = env.Get<IStoreService>();
            store.SetValue("TestSecret", "hidden", true);
            store.SetValue("TestPlain", "shown");
            var again = new JsonSettingService(logService);
            Assert.Equal("hidden", again.GetValue("TestSecret", true));
            Assert.NotEqual("hidden", again.GetValue("TestSecret"));
            Assert.Equal("shown", again.GetValue("TestPlain"));
            again.RemoveKey("TestPlain");
            var third = new JsonSettingService(logService);
            Assert.Null(third.GetValue("TestPlain"));
            Assert.Equal("hidden", third.GetValue("TestSecret", true));
            third.RemoveKey("TestSecret");
        }

        private class Extra : ResourceManager
        {
            public override string GetString(string name, CultureInfo culture) => name == "Greeting" ? "Hello, {0}!" : null;
        }

        [Fact]
        public void LocalizationResolvesKeys()
        {
            var manager = env.Get<ILocalizationManager>();
            manager.AddResources(new Extra());
            Assert.Equal("The path is invalid.", manager.GetString("PathIsInvalid"));
            Assert.Equal("?NoSuchKey?", manager.GetString("NoSuchKey"));
            Assert.Equal("Hello, Ann!", manager.GetString("Greeting", "Ann"));
            Assert.Equal("Casual", ((IDynamicObject)manager).InvokeMember("GetString", new object[] { Genre.Casual }, null, null));
            var resolver = BindingServiceProvider.ResourceResolver;
            Assert.Equal("Strategy", resolver.ResolveMethod("LocalizeEnum").Invoke(null, new object[] { Genre.Strategy }, null));
            Assert.Equal("2 min 5 s ", resolver.ResolveMethod("TimeToKindString").Invoke(null, new object[] { 125u }, null));
        }

        [Fact]
        public async Task LibraryShowsTabsGamesAndGamePage()
        {
            var main = env.ViewModel<MainViewModel>();
            Assert.Null(main.CurrentView);
            await Wait.Until(() => main.CurrentView != null);
            Assert.IsType<StoreViewModel>(main.CurrentView);
            main.SelectedTab = ExistTabs.MyGames;
            var games = Assert.IsType<GamesViewModel>(main.CurrentView);
            var list = Assert.IsType<OwnedGamesViewModel>(games.SelectedItem);
            var game = Assert.Single(list.Games);
            Assert.Equal("Strategy", game.Genre);

            var showing = ((AsyncRelayCommand<OwnedGameInfo>)games.ShowSingleGameCommand).ExecuteAsync(game.Game);
            Assert.Same(game.Game, Assert.IsType<SingleGameViewModel>(games.SelectedItem).Game);
            main.SelectedTab = ExistTabs.MyGames;
            Assert.Same(list, games.SelectedItem);
            Assert.Same(list, Assert.Single(games.ItemsSource));
            await Wait.Within(showing);
        }
    }
}
