// Stand-in for the app store's in-app purchases: every purchase answers unpaid; only a test may set it to paid.
using System;

public static class AppStore
{
    internal static bool paidForTests;

    public static void Purchase(string product, Action<bool> done)
    {
        done(paidForTests);
    }
}
