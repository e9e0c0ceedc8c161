// Stand-in for the other skin mod, Mesugaki, whose global touch hook BattleWear neutralizes.
// A void method and a lambda each count a touch, so a skipped hook shows as no count.
using System;
using System.Runtime.CompilerServices;

namespace Mesugaki.Core;

public static class GlobalTouchHook
{
    public static int Touches;

    public static readonly Action OnTouchLambda = () => Touches++;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void OnTouch() => Touches++;
}
