using FMOD;
using FMOD.Studio;

/// <summary>
/// Helpers over the FMOD API.
/// </summary>
public static class FMODUtils
{
    /// <summary>
    /// Counts the channels playing under the instance's channel group (nested groups included):
    /// real ones and virtual ones. real is -1 when the instance has no channel group.
    /// </summary>
    public static void GetVirtualizationInfo(EventInstance instance, out int real, out int virt)
    {
        real = 0;
        virt = 0;
        ChannelGroup group;
        if (!instance.isValid() || instance.getChannelGroup(out group) != RESULT.OK || !group.hasHandle())
        {
            real = -1;
            return;
        }
        CountChannels(group, ref real, ref virt, 0);
    }

    private static void CountChannels(ChannelGroup group, ref int real, ref int virt, int depth)
    {
        int channelCount;
        if (group.getNumChannels(out channelCount) == RESULT.OK)
        {
            for (int i = 0; i < channelCount; i++)
            {
                Channel channel;
                bool isVirtual;
                if (group.getChannel(i, out channel) == RESULT.OK && channel.isVirtual(out isVirtual) == RESULT.OK)
                {
                    if (isVirtual)
                    {
                        virt++;
                    }
                    else
                    {
                        real++;
                    }
                }
            }
        }
        // Channel groups form a tree; the depth limit guards against a malformed (cyclic) graph.
        int groupCount;
        if (depth < 16 && group.getNumGroups(out groupCount) == RESULT.OK)
        {
            for (int i = 0; i < groupCount; i++)
            {
                ChannelGroup child;
                if (group.getGroup(i, out child) == RESULT.OK)
                {
                    CountChannels(child, ref real, ref virt, depth + 1);
                }
            }
        }
    }
}
