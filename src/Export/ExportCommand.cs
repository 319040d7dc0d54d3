/*
 * Starts the export job: keeps the command data that ExportData reads, then shows ExportForm,
 * which writes the package while it loads.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace IXRONO.Export
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ExportCommand : IExternalCommand
    {
        public static ExternalCommandData CommandData { get; private set; }

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            CommandData = commandData;
            using (ExportForm form = new ExportForm(new ExportData()))
            {
                form.ShowDialog();
            }
            return Result.Succeeded;
        }
    }
}
