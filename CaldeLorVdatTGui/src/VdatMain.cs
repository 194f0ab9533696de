/*
 * Entry point. With an argument, it opens that project, restarts it through GuiHelper and closes
 * it, with no menu. If the argument contains '?', it prints usage instead. With no argument, it
 * runs the interactive console menu.
 */
using System;
using CaldeLor.Vdat.Base;

namespace CaldeLor.Vdat.TGui
{
    class VdatMain
    {
        static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                if (args[0].Contains('?'))
                {
                    Console.WriteLine("Aufruf mit Projektname für Projekt-Neustart.");
                    return;
                }

                VdatTGui vdatTGui = new VdatTGui();
                vdatTGui.GuiHelper.OpenProject(args[0]);
                vdatTGui.GuiHelper.NeuStartProjectAsync(false, false).GetAwaiter().GetResult();
                vdatTGui.GuiHelper.CloseProject();

                return;
            }

            VdatTGui vdatGui = new VdatTGui();
            vdatGui.Run();
        }
    }
}
