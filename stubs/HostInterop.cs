// Stand-in for the host's interop assemblies (iRRX, TDCOLib, DCAppleLib): the document-capture host
// supplies the real ones. Only the members that the ruleset uses are declared here.
using System;

namespace iRRX
{
    /// <summary>The interface through which the host drives a ruleset.</summary>
    public interface iRSnet
    {
        object Get(string strName);
        void Set(string strName, object oValue);
        event EventHandler CallBackEvent;
        int ShowRuleset();
    }
}

namespace TDCOLib
{
    public interface IDCO
    {
        string ID { get; }
        int Type { get; }
        int Status { get; }
        int Options { get; }
        string Text { get; }
    }

    public interface IDCOSetup
    {
        string Path { get; }
    }

    public interface IDCOSetupNode
    {
        string Name { get; }
        int ObjectType { get; }
    }
}

namespace DCAppleLib
{
    public interface IDCAppInfo
    {
        string Name { get; }
    }
}
