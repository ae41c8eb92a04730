/*
 * Hands the iOS start to UIKit, with AppDelegate as the app delegate.
 */
using UIKit;

namespace IxveVio.Client.iOS;

public static class Application
{
    private static void Main(string[] args) => UIApplication.Main(args, null, typeof(AppDelegate));
}
