/*
 * Runs a caller's model edits inside a named Revit transaction, then commits or rolls it back
 * depending on the status the action leaves.
 */
using System;

namespace IXRONO.NewExport
{
    public static class DocumentExtension
    {
        public static void Invoke(this Autodesk.Revit.DB.Document doc, Action<Autodesk.Revit.DB.Transaction> action, string name = "default")
        {
            using (Autodesk.Revit.DB.Transaction transaction = new Autodesk.Revit.DB.Transaction(doc, name)) {
                transaction.Start();
                action(transaction);
                // The action is handed the transaction and may commit or roll back itself. Only a
                // still-Started transaction is committed here, and a Committed or Pending one is
                // left alone.
                switch (transaction.GetStatus()) {
                    case Autodesk.Revit.DB.TransactionStatus.Started:
                        transaction.Commit();
                        break;
                    case Autodesk.Revit.DB.TransactionStatus.Error:
                        transaction.RollBack();
                        break;
                    case Autodesk.Revit.DB.TransactionStatus.Committed:
                        break;
                    case Autodesk.Revit.DB.TransactionStatus.Pending:
                        break;
                }
            }
        }
    }
}
