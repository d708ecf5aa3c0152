/*
 * Defines the platform services the shared code calls: app folder path, vibration, snack bar and
 * toast messages, browser and dialer launch, an async Firebase token, closing the app, and screen
 * dimensions.
 */
using System.Threading.Tasks;

namespace RenteRo
{
    public interface IDEVICE
    {
        string AppFolderPath();
        void Vibrator(long period);
        void SnackBar(string message, int duration);
        void ToastLong(string message);
        void WebBrowserLaunch(string url);
        void DialPhoneNumber(string phone);
        Task<string> FirebaseInstanceId_Instance_Token();

        void CloseApplication();

        int ScreenWidth { get; }
        int ScreenHeight { get; }

    }
}
