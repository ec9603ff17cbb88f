/*
 * Samples per-frame performance figures into a MetricRecorderCollection: frame rate, allocated
 * memory in MB, vertex, SetPass and draw-call counts read from Unity profiler recorders, and FMOD
 * CPU usage. It also stores frame-stamped text labels for game events such as warps, reloads,
 * state changes and resolution, and can write everything to a JSON file. SetMetricsRecording
 * switches recording on or off and starts or disposes the profiler recorders. While it is on,
 * Update must run once per frame to record and, with autosave, to save on a frame interval. Stat
 * indices are resolved whenever the collection is built, and every label method does nothing while
 * recording is off.
 */
using UnityEngine;
using System.IO;
using Unity.Profiling;
using System.Collections.Generic;
using System;
using UnityEngine.Profiling;

public class CocoonMetricsRecorder {

    const int maxWindowCount = 6000;

    /// <summary>
    /// Counted in frames: 60 * 1200 = 72000, which is 20 minutes at 60 frames per second.
    /// </summary>
    public static int metricsAutoSaveInterval = 60 * 1200;
    int windowSize = 180;
    MetricRecorderCollection mrc;

    /// <summary>
    /// These stay -1 until CreateMetricRecorderCollection looks them up, and they are only valid
    /// for the collection that produced them.
    /// </summary>
    int statIdxFrameRate = -1;
    int statIdxAllocatedMemory = -1;
    int statIdxVertices = -1;
    int statIdxSetPassCalls = -1;
    int statIdxDrawCalls = -1;
    int statIdxAudioCpuStudioUpdate = -1;
    int statIdxAudioCpuCoreUpdate = -1;
    int statIdxAudioCpuDsp = -1;
    /// <summary>
    /// Frame number that Update must pass before the next autosave; each save moves it forward by
    /// metricsAutoSaveInterval.
    /// </summary>
    int metricsSaveFrame = 60;

    CustomSampler metricsRecorderSampler;

    string fileTime;
    string path = "";

    string infoString;

    bool metricsRecording = false;
    bool metricsAutoSave = false;
    bool hasRecordedInitialStats = false;
    bool loggedsaveMessage = false;

    string saveMessage = "";

    // Temp mutable that can be used at any time
    MutableString mstr;

    public CocoonMetricsRecorder(BuildInfo buildInfo, string infoString) {
        // The time stamp is taken once, before GetPath uses it, so every save in this session
        // overwrites the same file.
        fileTime = System.DateTime.Now.ToString("yyyy-MM-dd-HHmm");
        this.infoString = infoString;
        path = GetPath(buildInfo);
        saveMessage = "Saving Performance stats to file '" + path + "'";
        mrc = CreateMetricRecorderCollection();
        metricsRecorderSampler = CustomSampler.Create("Metrics", false);
        mstr = new MutableString(128);
    }

    /// <summary>
    /// Replacing the collection must go through here, because the stat index fields are re-resolved
    /// against the new instance.
    /// </summary>
    MetricRecorderCollection CreateMetricRecorderCollection() {
        MetricRecorderCollection mrc = new MetricRecorderCollection(windowSize, maxWindowCount, infoString);
        statIdxFrameRate = mrc.GetKeyIdx("Frame rate");
        statIdxAllocatedMemory = mrc.GetKeyIdx("Allocated memory (MB)");
        statIdxVertices = mrc.GetKeyIdx("Vertex count");
        statIdxSetPassCalls = mrc.GetKeyIdx("SetPass calls");
        statIdxDrawCalls = mrc.GetKeyIdx("Draw calls");
        statIdxAudioCpuDsp = mrc.GetKeyIdx("FMOD DSP CPU Usage");
        statIdxAudioCpuCoreUpdate = mrc.GetKeyIdx("FMOD Core Update CPU Usage");
        statIdxAudioCpuStudioUpdate = mrc.GetKeyIdx("FMOD Studio Update CPU Usage");
        return mrc;
    }

    public void HandleTriggerSavePoint(LoadGameStateSystem.GameStates gameState) {
        if (metricsRecording) {
            mrc.AddLabelIfIdChanged(Time.frameCount, (int)gameState, gameState.ToString());
        }
    }

    public void LogLabel(string label) {
        if (metricsRecording) {
            mrc.AddLabel(Time.frameCount, label);
        }
    }

    public void LogCurrentResolution(string logPrefix) {
        if (metricsRecording) {
            Resolution reso = Screen.currentResolution;
            int width_reso = reso.width;
            int height_reso = reso.height;

            FullScreenMode fullScreenMode = Screen.fullScreenMode;
            mrc.AddLabel(Time.frameCount, string.Format("{0} {1}x{2} {3}", new object[] { logPrefix, width_reso, height_reso, fullScreenMode }));
        }
    }

    public void HandleWarp(Universe current, Universe target) {
        if (metricsRecording) {
            Log("HandleWarp");
            // A null universe is labelled as None, so a warp from or to nowhere still gets a
            // label.
            OrbAbility.OrbAbilityTypes fromOrbType = current == null ? OrbAbility.OrbAbilityTypes.None : current.type;
            OrbAbility.OrbAbilityTypes destOrbType = target == null ? OrbAbility.OrbAbilityTypes.None : target.type;

            string fromString = EnumNames<OrbAbility.OrbAbilityTypes>.GetName((int)fromOrbType);
            string toString = EnumNames<OrbAbility.OrbAbilityTypes>.GetName((int)destOrbType);

            // Reuses the shared mstr buffer rather than concatenating strings; Set starts the text
            // over before the two Adds.
            mstr.Set(fromString);
            mstr.Add(" -> ");
            mstr.Add(toString);
            mrc.AddLabel(Time.frameCount, mstr.GetString());
        }
    }

    internal void HandleReloadStart(LoadGameStateSystem.GameStates state) {
        if (metricsRecording) {
            mrc.AddLabel(Time.frameCount, "Reload " + state.ToString());
        }
    }

    public List<MetricRecorderCollection.Label> GetLabels() {
        return mrc.GetLabelsEditor();
    }

    /// <summary>
    /// Returns true only on frames where an autosave was written.
    /// </summary>
    public bool Update() {
        bool wasWritten = false;

        if (metricsRecording) {
            int currentFrame = Time.frameCount;
        
            Record();

            if (metricsAutoSave) {
                // Example: recording enabled with autosave at frame 100 sets the threshold to
                // 72100, so the first save happens at frame 72101 and the next threshold becomes
                // 144100.
                if (currentFrame > metricsSaveFrame) {
                    metricsSaveFrame += metricsAutoSaveInterval;
                    wasWritten = true;
                    SaveToJSON();
                }
            }
        }

        return wasWritten;
    }

    public void SetMetricsRecording(bool recordingEnabled, bool autosave) {
        // The autosave flag is applied on every call, but recorders, the initial-stats flag and
        // the save threshold change only when the recording state actually flips.
        metricsAutoSave = autosave;
        if (metricsRecording != recordingEnabled) {
            hasRecordedInitialStats = false;

            this.metricsRecording = recordingEnabled;
            if (autosave) {
                this.metricsSaveFrame = Time.frameCount + metricsAutoSaveInterval;
            }
            if (recordingEnabled) {
                // A capacity of 1 with SumAllSamplesInFrame makes LastValue the summed count for
                // the most recent frame.
                drawCallRecorder = ProfilerRecorder.StartNew(ProfilerCategory.Render, "Draw Calls Count", 1, ProfilerRecorderOptions.WrapAroundWhenCapacityReached | ProfilerRecorderOptions.SumAllSamplesInFrame);
                setPassRecorder = ProfilerRecorder.StartNew(ProfilerCategory.Render, "SetPass Calls Count", 1, ProfilerRecorderOptions.WrapAroundWhenCapacityReached | ProfilerRecorderOptions.SumAllSamplesInFrame);
                verticesRecorder = ProfilerRecorder.StartNew(ProfilerCategory.Render, "Vertices Count", 1, ProfilerRecorderOptions.WrapAroundWhenCapacityReached | ProfilerRecorderOptions.SumAllSamplesInFrame);
            } else {
                // This branch runs only when recording flips from on to off, so it disposes the
                // recorders that were started when recording was switched on.
                drawCallRecorder.Dispose();
                setPassRecorder.Dispose();
                verticesRecorder.Dispose();
            }
        }
    }

    ProfilerRecorder verticesRecorder;
    ProfilerRecorder setPassRecorder;
    ProfilerRecorder drawCallRecorder;

    public void Record() {

        float frameDelta = Time.deltaTime;
        // Guards against division by zero: a deltaTime of 0.02 gives 50, and a deltaTime of 0
        // records -1.
        float frameRate = frameDelta > 0.0f ? 1.0f / frameDelta : -1.0f;
        // Integer division from bytes to MB truncates, so 1.5 GiB records as 1536.
        long allocatedMemory = Profiler.GetTotalAllocatedMemoryLong() / 1024 / 1024;

        // A recorder that is not valid records 0 instead of a stale value.
        long vertices = verticesRecorder.Valid ? verticesRecorder.LastValue : 0;
        long setPassCalls = setPassRecorder.Valid ? setPassRecorder.LastValue : 0;
        long drawCalls = drawCallRecorder.Valid ? drawCallRecorder.LastValue : 0;

        mrc.GetRecorder(statIdxFrameRate).Record(frameRate);
        mrc.GetRecorder(statIdxAllocatedMemory).Record(allocatedMemory);
        mrc.GetRecorder(statIdxVertices).Record(vertices);
        mrc.GetRecorder(statIdxSetPassCalls).Record(setPassCalls);
        mrc.GetRecorder(statIdxDrawCalls).Record(drawCalls);

        FMOD.Studio.CPU_USAGE cpuStudio;
        FMOD.CPU_USAGE cpuCore;
        AudioGlobals.instance.system.studioSystem.getCPUUsage(out cpuStudio, out cpuCore);

        mrc.GetRecorder(statIdxAudioCpuDsp).Record(cpuCore.dsp);
        mrc.GetRecorder(statIdxAudioCpuCoreUpdate).Record(cpuCore.update);
        mrc.GetRecorder(statIdxAudioCpuStudioUpdate).Record(cpuStudio.update);

        // Adds a resolution label once per recording session, because SetMetricsRecording clears
        // this flag whenever recording is toggled.
        if (!hasRecordedInitialStats) {
            LogCurrentResolution("Reso:");
            hasRecordedInitialStats = true;
        }
    }

    public void ToDebugString(MutableString mstr) {

        mstr.Add("CocoonMetricsRecorder");
        mstr.Add("\n Data file: '");
        mstr.Add(path);
        mstr.Add("'");
        mstr.Add("\n Recording: ");
        mstr.Add(metricsRecording ? "ON " : "OFF");
        mstr.Add("\n Autosave : ");
        mstr.Add(metricsAutoSave ? "ON " : "OFF");
        mstr.Add("\n Autosave interval: ");
        mstr.AddInt(metricsAutoSaveInterval);
        mstr.Add(" frames");
        mstr.Add("\n\n");

        mrc.ToDebugString(mstr);
    }

    public void SaveToJSON() {
        // With an empty path nothing happens at all, and no "Save metrics" label is added either.
        if (!string.IsNullOrEmpty(path)) {
            mrc.AddLabel(Time.frameCount, "Save metrics");
            // The save message is logged only on the first save of this recorder's lifetime.
            if (!loggedsaveMessage) {
                Log(saveMessage);
                loggedsaveMessage = true;
            }
            mrc.SaveJSON(path);
        }
    }

    internal void SetWindowSize(int optMetricWindowSize) {
        // Changing the size builds a new collection, so samples and labels held by the old one are
        // no longer reachable from here.
        if (windowSize != optMetricWindowSize) {
            this.windowSize = optMetricWindowSize;
            this.mrc = CreateMetricRecorderCollection();
        }
    }

    string GetPath(BuildInfo buildInfo) {
        // File name has the form metrics-<version>-<time stamp>.json and is resolved into the
        // console log folder.
        string name = "metrics-" + buildInfo.version + "-" + fileTime + ".json";
        return DebugUtils.GetConsoleLogPath(name);
    }

    void Log(string str) {
      
    }
}
