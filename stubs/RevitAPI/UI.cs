// Stand-in for Revit's API: UI application, commands, selection, task dialogs, attributes and the named-only element classes.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace Autodesk.Revit.UI
{
    public enum Result
    {
        Failed = -1, Succeeded = 0, Cancelled = 1
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication app)
        {
            Application = app;
        }
        public UIApplication Application { get; }
    }

    public class UIApplication
    {
        UIDocument active;
        public UIApplication(Autodesk.Revit.ApplicationServices.Application app)
        {
            Application = app;
        }
        public Autodesk.Revit.ApplicationServices.Application Application { get; }
        /// <summary>
        /// The active document is the first in Application.Documents, taken on first read and kept
        /// even if later documents open, while Revit gives the document active in its window; with
        /// no documents open it stays null.
        /// </summary>
        public UIDocument ActiveUIDocument
        {
            get
            {
                if (active == null && Application.Documents.Size > 0)
                {
                    active = new UIDocument(Application.Documents.Cast<Document>().First());
                }
                return active;
            }
        }
    }

    public class UIDocument
    {
        public UIDocument(Document doc)
        {
            Document = doc;
            Selection = new Selection.Selection(doc);
        }
        public Document Document { get; }
        public Selection.Selection Selection { get; }
    }

    public enum TaskDialogResult
    {
        None, Ok, Cancel, Retry, Yes, No, Close
    }

    public class TaskDialog
    {
        /// <summary>
        /// Revit shows a modal dialog and waits for the user, but this stub only writes the title
        /// and text to the console and returns Ok at once.
        /// </summary>
        public static TaskDialogResult Show(string title, string text)
        {
            Console.WriteLine(title + ": " + text);
            return TaskDialogResult.Ok;
        }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType
    {
        Nothing, Element, PointOnElement, Edge, Face, LinkedElement, Subelement
    }

    // Picking returns the current selection, or throws as Esc does when nothing is selected.
    public class Selection
    {
        Document doc;
        internal Selection(Document d)
        {
            doc = d;
        }
        public ICollection<ElementId> GetElementIds() => doc.selection.ToList();
        public void SetElementIds(ICollection<ElementId> ids) => doc.selection = ids.ToList();
        List<Element> Picked()
        {
            var l = doc.selection.Select(doc.GetElement).Where(e => e != null).ToList();
            if (l.Count == 0)
            {
                throw new Autodesk.Revit.Exceptions.OperationCanceledException("The user aborted the pick operation.");
            }
            return l;
        }
        public IList<Element> PickElementsByRectangle(string prompt) => Picked();
        /// <summary>
        /// The object type is ignored: the reference is always to the first selected element that
        /// resolves, while Revit lets the user pick the kind of object asked for.
        /// </summary>
        public Reference PickObject(ObjectType t) => new Reference(Picked()[0]);
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class DialogBoxShowingEventArgs : EventArgs
    {
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class ApplicationException : System.ApplicationException
    {
        public ApplicationException(string message) : base(message)
        {
        }
    }

    public class OperationCanceledException : ApplicationException
    {
        public OperationCanceledException(string message) : base(message)
        {
        }
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode
    {
        Automatic, Manual, ReadOnly
    }

    public enum RegenerationOption
    {
        Automatic, Manual
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode)
        {
            Mode = mode;
        }
        public TransactionMode Mode { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegenerationAttribute : Attribute
    {
        public RegenerationAttribute(RegenerationOption option)
        {
            Option = option;
        }
        public RegenerationOption Option { get; }
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class Railing : Element
    {
    }

    public class TopRail : Element
    {
    }

    public class Stairs : Element
    {
    }

    public class StairsLanding : Element
    {
    }

    public class StairsRun : Element
    {
    }

    public class TopographySurface : Element
    {
    }
}

namespace Autodesk.Revit.DB.Structure
{
    public class AnalyticalModel : Element
    {
    }

    public class AnalyticalModelColumn : AnalyticalModel
    {
    }

    public class FabricArea : Element
    {
    }

    public class FabricSheet : Element
    {
    }

    public class Truss : Element
    {
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public class Duct : Element
    {
    }

    public class DuctInsulation : InsulationLiningBase
    {
    }

    public class DuctLining : InsulationLiningBase
    {
    }
}

namespace Autodesk.Revit.DB.Plumbing
{
    public class PipeInsulation : InsulationLiningBase
    {
    }
}
