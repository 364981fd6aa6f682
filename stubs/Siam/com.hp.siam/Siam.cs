// Stand-in for the maker's SIAM provider framework (assembly com.hp.siam), with only the members the 011 providers
// use. A provider registers handlers for get, put and exec; the framework parses the request document, calls them
// and writes their answers. The maker's own document format is not known here; this stand-in's format:
//   request:  <siam> followed by items of the method called (other elements are ignored), e.g.
//             <siam><get name="isenabled" maxlength="0"/></siam>         (maxlength optional, passed on to the provider)
//             <siam><put name="logging" value="true"/></siam>
//             <siam><exec method="enable"/></siam>
//   answer:   the same root with one element per answer item, in the provider's order:
//             <get name=".." value=".." code=".." info=".."/>, <put name=".." code=".." info=".."/>,
//             <exec method=".." code=".." info=".."/>   (code: whatever the provider set; 011 uses 0, 1, 999)
//   returns:  0 answered, 1 no provider handler registered, 2 the request is not such a document or the handler
//             failed (the answer is then empty).
// The log goes to stderr, one "siam <level>: <text>" line each.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using com.hp.siam.attributes;
using com.hp.siam.models;

namespace com.hp.siam.attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class SiamProviderAttribute : Attribute
    {
        public SiamProviderAttribute(string schema, string className, string wmiNamespace, string vendor, string description, bool i1Allowed)
        {
            Schema = schema; ClassName = className; WmiNamespace = wmiNamespace; Vendor = vendor; Description = description; I1Allowed = i1Allowed;
        }

        public string Schema { get; }
        public string ClassName { get; }
        public string WmiNamespace { get; }
        public string Vendor { get; }
        public string Description { get; }
        public bool I1Allowed { get; }  // whether WMI may set the provider's properties directly (else only through put)
        public string CorrelationID { get; set; }
        public string Version { get; set; }
    }
}

namespace com.hp.siam.models
{
    public class SiamGet { public string Name; public int MaxValueLength; }
    public class SiamPut { public string Name; public string Value; }
    public class SiamExec { public string Method; }
    public class SiamGetItemResponse { public string Name; public string Value; public int Code; public string Info; }
    public class SiamPutItemResponse { public string Name; public int Code; public string Info; }
    public class SiamExecResponseMethodItem { public string Method; public int Code; public string Info; }
    public class SiamGetResponse { public List<SiamGetItemResponse> responses; }
    public class SiamPutResponse { public List<SiamPutItemResponse> responses; }
    public class SiamExecResponse { public List<SiamExecResponseMethodItem> responses; }
}

namespace com.hp.siam
{
    public class SiamLogger
    {
        public void verbose(string format, params object[] args) => Write("verbose", format, args);
        public void error(string format, params object[] args) => Write("error", format, args);
        public void tracein(string format, params object[] args) => Write("tracein", format, args);
        public void traceout(string format, params object[] args) => Write("traceout", format, args);
        private static void Write(string level, string format, object[] args) =>
            Console.Error.WriteLine("siam " + level + ": " + (args.Length > 0 ? string.Format(format, args) : format));
    }

    public abstract class SiamMethodEventArgs : EventArgs { public List<object> Request = new List<object>(); }
    public class SiamGetMethodEventArgs : SiamMethodEventArgs { public SiamGetResponse Response; }
    public class SiamPutMethodEventArgs : SiamMethodEventArgs { public SiamPutResponse Response; }
    public class SiamExecMethodEventArgs : SiamMethodEventArgs { public SiamExecResponse Response; }

    public abstract class SiamService
    {
        protected static readonly SiamLogger logger = new SiamLogger();

        protected bool IsI1Allowed =>
            GetType().GetCustomAttributes(typeof(SiamProviderAttribute), false).Cast<SiamProviderAttribute>().Any(a => a.I1Allowed);

        private static XAttribute A(string name, object value) => new XAttribute(name, value ?? "");

        private static int Handle<T>(string xml, string verb, EventHandler<T> handler, object sender, Func<XElement, object> item,
            Func<T, IEnumerable<XElement>> answer, out string xmlResponse) where T : SiamMethodEventArgs, new()
        {
            xmlResponse = "";
            if (handler == null)
            {
                logger.error("No provider handler registered for " + verb);
                return 1;
            }
            try
            {
                XElement root = XElement.Parse(xml);
                if (root.Name != "siam") throw new FormatException("The root element is not <siam>");
                var args = new T();
                args.Request.AddRange(root.Elements(verb).Select(item));
                handler(sender, args);
                xmlResponse = new XElement("siam", answer(args)).ToString(SaveOptions.DisableFormatting);
                return 0;
            }
            catch (Exception e)
            {
                logger.error(verb + " failed: " + e.Message);
                return 2;
            }
        }

        internal static int Get(string xml, EventHandler<SiamGetMethodEventArgs> handler, object sender, out string xmlResponse) =>
            Handle(xml, "get", handler, sender, e => new SiamGet { Name = (string)e.Attribute("name") ?? "", MaxValueLength = (int?)e.Attribute("maxlength") ?? 0 },
                a => a.Response.responses.Select(r => new XElement("get", A("name", r.Name), A("value", r.Value), A("code", r.Code), A("info", r.Info))), out xmlResponse);

        internal static int Put(string xml, EventHandler<SiamPutMethodEventArgs> handler, object sender, out string xmlResponse) =>
            Handle(xml, "put", handler, sender, e => new SiamPut { Name = (string)e.Attribute("name") ?? "", Value = (string)e.Attribute("value") ?? "" },
                a => a.Response.responses.Select(r => new XElement("put", A("name", r.Name), A("code", r.Code), A("info", r.Info))), out xmlResponse);

        internal static int Exec(string xml, EventHandler<SiamExecMethodEventArgs> handler, object sender, out string xmlResponse) =>
            Handle(xml, "exec", handler, sender, e => new SiamExec { Method = (string)e.Attribute("method") ?? "" },
                a => a.Response.responses.Select(r => new XElement("exec", A("method", r.Method), A("code", r.Code), A("info", r.Info))), out xmlResponse);
    }

    // A provider with one instance: the handlers registered by its (binding) constructor answer the static calls.
    public abstract class SiamSingletonService : SiamService
    {
        protected static event EventHandler<SiamGetMethodEventArgs> OnGetMethodCalled;
        protected static event EventHandler<SiamPutMethodEventArgs> OnPutMethodCalled;
        protected static event EventHandler<SiamExecMethodEventArgs> OnExecMethodCalled;

        protected static void RemoveAllRegistrations()
        {
            OnGetMethodCalled = null;
            OnPutMethodCalled = null;
            OnExecMethodCalled = null;
        }

        protected static int getImpl(string xmlDocument, out string xmlResponse) => Get(xmlDocument, OnGetMethodCalled, null, out xmlResponse);
        protected static int putImpl(string xmlDocument, out string xmlResponse) => Put(xmlDocument, OnPutMethodCalled, null, out xmlResponse);
        protected static int execImpl(string xmlDocument, out string xmlResponse) => Exec(xmlDocument, OnExecMethodCalled, null, out xmlResponse);
    }

    // A provider with one instance per key (T is the object it reports on); each instance answers its own calls.
    public abstract class SiamInstanceService<T> : SiamService
    {
        protected readonly T Model;

        protected SiamInstanceService(T model) { Model = model; }

        protected event EventHandler<SiamGetMethodEventArgs> OnGetMethodCalled;
        protected event EventHandler<SiamPutMethodEventArgs> OnPutMethodCalled;
        protected event EventHandler<SiamExecMethodEventArgs> OnExecMethodCalled;

        public int get(string xmlDocument, out string xmlResponse) => Get(xmlDocument, OnGetMethodCalled, this, out xmlResponse);
        public int put(string xmlDocument, out string xmlResponse) => Put(xmlDocument, OnPutMethodCalled, this, out xmlResponse);
        public int exec(string xmlDocument, out string xmlResponse) => Exec(xmlDocument, OnExecMethodCalled, this, out xmlResponse);
    }
}
