// Stand-in for TIM's demo check: no licence can be had here, so this is always the demo.
public static class TimDemo
{
    public static bool IsDemo()
    {
        return true;
    }
}
