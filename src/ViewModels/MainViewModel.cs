namespace Balloons.ViewModels
{
    /// <summary>
    /// This class contains properties that a View can data bind to.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        public async void OnMenu()
        {
            await App.Navigation.PushModalAsync(new UI.MenuPage());
        }
    }
}
