using ManageabilityLib;

namespace ValneMex
{
    // Moved here from 011 (SureClickMachine.cs), where they were nested in SureClickUser.
    public class BrActiveVMStats
    {
        public int BrowserVMs { get; private set; }
        public int DocumentVMs { get; private set; }
        public int PreviewVMs { get; private set; }
        public int ProtectedVMs { get; private set; }

        public int TotalMicroVMs
        {
            get { return BrowserVMs + DocumentVMs + PreviewVMs; }
        }

        public BrActiveVMStats(ActiveVMStats stats)
        {
            BrowserVMs = stats.browserVMs;
            DocumentVMs = stats.documentVMs;
            PreviewVMs = stats.previewVMs;
            ProtectedVMs = stats.protectedVMs;
        }
    }

    public class BrCumulativeVMStats
    {
        public long VMsCreated { get; private set; }
        public long DocsOpened { get; private set; }
        public long PagesOpened { get; private set; }

        public BrCumulativeVMStats(CumulativeVMStats stats)
        {
            VMsCreated = stats.vmsCreated;
            DocsOpened = stats.documentsOpened;
            PagesOpened = stats.pagesOpened;
        }
    }
}
