/*
 * Creates and starts an FMOD Studio event at startup, then takes the DSP at transceiverDSPIndex on
 * the event's channel group. Every frame after that, it sets that DSP's transceiver channel from
 * the channel field, so the channel can be changed live in the inspector.
 */
using System;
using UnityEngine;

public class TestFMODSwitchTransceiver : UniverseBehaviour
{
	[FMODUnity.EventRef]
	public string evtName;
	[Range(0,31)]
	public int channel = 7;
	public int transceiverDSPIndex = 1;

	FMOD.Studio.EventInstance orbEventInstance;
	FMOD.DSP transceiver;
	string name;

	void Start()
    {
		FMOD.Studio.System studio = FMODUnity.RuntimeManager.StudioSystem;

		FMOD.Studio.EventDescription desc;
		Audio.CheckError(studio.getEvent(evtName, out desc), this);
		Audio.CheckError(desc.createInstance(out orbEventInstance), this);
		Audio.CheckError(orbEventInstance.start(), this);
		// Studio calls are queued, so the commands are flushed here so that the started instance
		// has a channel group before it is queried next.
		Audio.CheckError(studio.flushCommands(), this);

		FMOD.ChannelGroup channelGroup;
		Audio.CheckError(orbEventInstance.getChannelGroup(out channelGroup), this);

		Audio.CheckError(channelGroup.getDSP(transceiverDSPIndex, out transceiver), this);
		uint version;
		int numDrivers, numPlugins, linearChannelCount;
		transceiver.getInfo(out name, out version, out numDrivers, out numPlugins, out linearChannelCount);
	}

    void Update()
    {
		Audio.CheckError(transceiver.setParameterInt((int)FMOD.DSP_TRANSCEIVER.CHANNEL, channel), this);
	}

	[RuntimeInfo]
	public string Info()
	{
		return name;
	}
}
