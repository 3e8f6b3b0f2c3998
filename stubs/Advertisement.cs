// Stand-in for the ad network: shows no ad, and reports each one as watched to its end.
using System;

public static class Advertisement
{
    public static void Show(Action<bool> finished)
    {
        finished(true);
    }
}
