using System;
using System.IO;
using System.Runtime.InteropServices;
using ManageabilityLib;
using IStream = System.Runtime.InteropServices.ComTypes.IStream;
using STATSTG = System.Runtime.InteropServices.ComTypes.STATSTG;

namespace ValneMex
{
    // The product version that names the versioned registry keys.
    public static class BralaraParams
    {
        public const string APP_VERSION = InternalStrings.Version;
    }

    public enum RegResult
    {
        ERROR_SUCCESS = 0,
        ERROR_FILE_NOT_FOUND = 2
    }

    // Namespace of the callers' `using static` lines.
    public static class DiagnosticsHelpers
    {
    }

    public partial class Utils
    {
        public static string VersionString => BralaraParams.APP_VERSION;

        // Namespace of the callers' `using static` lines.
        public static class BrDbg
        {
        }

        // Starts a program: waiting for it, as Call(executable, args, visible) does (its exit code, and its output when
        // outputResult); without waiting, as Spawn does (0 once started, -1 when it cannot be started).
        public static ProcessResult Call(String executable, String args, bool outputResult, bool waitForExit, bool visible = false)
        {
            if (!waitForExit)
            {
                return new ProcessResult(Spawn(executable, args, visible) ? 0 : -1);
            }
            ProcessResult result = Call(executable, args, visible);
            if (!outputResult)
            {
                result.Output = new string[] { };
            }
            return result;
        }
    }

    public class ProcessInfo
    {
        public string ProcessName { get; set; }
        public bool IsCulprit { get; set; }
    }

    public class BrStateProgress
    {
        public int Percent { get; private set; }
        public int SecondsRemaining { get; private set; }

        public BrStateProgress(int percent, int secs)
        {
            Percent = percent;
            SecondsRemaining = secs;
        }

        public BrStateProgress(StateProgress progress) : this(progress.progress, checked((int)progress.secondsRemaining)) { }

        public BrStateProgress(OverallTemplateCreateProgress overall) : this(overall.percentage, overall.secondsRemaining) { }

        // The overall percentage, with the time left of the current user's own template.
        public BrStateProgress(OverallTemplateCreateProgress overall, TemplateCreateProgress user) : this(overall.percentage, user.secondsRemaining) { }

        public override string ToString() => $"[Percent: {Percent}, SecondsRemaining: {SecondsRemaining}]";
    }

    public class BrTemplateActionStatus
    {
        public bool Failed { get; protected set; }
        public bool Cancelled { get; protected set; }

        public override string ToString() => $"[Failed: {Failed}, Cancelled: {Cancelled}]";
    }

    public class BrTemplateCreationStatus : BrTemplateActionStatus
    {
        public BrTemplateCreationStatus(bool failed, bool cancelled)
        {
            Failed = failed;
            Cancelled = cancelled;
        }

        // A creation that errored, was blocked or was cancelled left no template: it failed.
        public BrTemplateCreationStatus(OverallTemplateCreateData data)
        {
            const OverallTemplateCreateStateFlags kFailed = OverallTemplateCreateStateFlags.OverallTemplateCreateStateErrored |
                OverallTemplateCreateStateFlags.OverallTemplateCreateStateBlocked | OverallTemplateCreateStateFlags.OverallTemplateCreateStateCanceled;
            Failed = (data.state & kFailed) != 0;
            Cancelled = (data.state & OverallTemplateCreateStateFlags.OverallTemplateCreateStateCanceled) != 0;
        }
    }

    public class BrSystemImage
    {
        public string Stage1Name { get; private set; }
        public string Stage2Name { get; private set; }
        public uint GenerationCount { get; private set; }

        public BrSystemImage(LoadedTemplateInfo info)
        {
            Stage1Name = info.stage1Name;
            Stage2Name = info.stage2Name;
            GenerationCount = info.generationCount;
        }

        public override string ToString() => $"[Stage1: {Stage1Name}, Stage2: {Stage2Name}, Generation: {GenerationCount}]";
    }

    public class BrMicroVMInfoRuntimeStat
    {
        public string Name { get; private set; }
        public object Value { get; private set; }

        public BrMicroVMInfoRuntimeStat(MicroVMInfoRuntimeStat stat)
        {
            Name = stat.name;
            Value = stat.value;
        }
    }

    public class BrAppInfo
    {
        private readonly MemoryStream mThumbnail;

        public long AppId { get; private set; }
        public long VMId { get; private set; }
        public long ProxyId { get; private set; }
        public ProxyState ProxyState { get; private set; }
        public uint ProxyFlags { get; private set; }
        public AppType Type { get; private set; }
        public string AppDisplayName { get; private set; }
        public string AppName { get; private set; }
        public string AppIconPath { get; private set; }
        public string Url { get; private set; }

        // The thumbnail image; null when there is none.
        public Stream ThumbnailImageStream => mThumbnail;

        public BrAppInfo(AppInfo info)
        {
            AppId = info.appId;
            VMId = info.vmId;
            ProxyId = info.proxyId;
            ProxyState = info.ProxyState;
            ProxyFlags = info.proxyStateFlags;
            Type = info.AppType;
            AppDisplayName = info.appDisplayName;
            AppName = info.appName;
            AppIconPath = info.appIconPath;
            Url = info.url;
            if (info.thumbnailImage is IStream stream)
            {
                mThumbnail = ReadStream(stream);
            }
        }

        private static MemoryStream ReadStream(IStream stream)
        {
            stream.Stat(out STATSTG stat, 1 /* STATFLAG_NONAME */);
            stream.Seek(0, 0 /* STREAM_SEEK_SET */, IntPtr.Zero);
            byte[] data = new byte[stat.cbSize];
            IntPtr read = Marshal.AllocCoTaskMem(sizeof(int));
            try
            {
                stream.Read(data, data.Length, read);
                return new MemoryStream(data, 0, Marshal.ReadInt32(read));
            }
            finally
            {
                Marshal.FreeCoTaskMem(read);
            }
        }

        public override string ToString() => $"[AppId: {AppId}, VMId: {VMId}, Type: {Type}, Name: {AppName}, ProxyState: {ProxyState}]";
    }
}
