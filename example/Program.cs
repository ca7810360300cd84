// Does the host's part: creates the ruleset and drives it only through iRRX.iRSnet.
using System;
using iRRX;

if (args.Length == 0)
{
    Console.WriteLine("usage: Example <config folder> [map-on-open rule] [map-on-close rule]");
    return;
}

iRSnet ruleset = new CreateDocuments.Rul.Ruleset();
ruleset.Set("ConfigBase", args[0]);
if (args.Length > 1) ruleset.Set("DCOMapOpenRule:1", args[1]);
if (args.Length > 2) ruleset.Set("DCOMapCloseRule:1", args[2]);

Console.WriteLine(ruleset.Get("Ruleset"));
Console.WriteLine("DCOMapOpenRule:1 = " + ruleset.Get("DCOMapOpenRule:1"));
Console.WriteLine("DCOMapCloseRule:1 = " + ruleset.Get("DCOMapCloseRule:1"));
