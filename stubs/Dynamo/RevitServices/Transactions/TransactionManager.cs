// Stand-in for Dynamo for Revit (RevitServices.Transactions.TransactionManager): not Dynamo's code; the nodes import its namespace and call none of its members.
namespace RevitServices.Transactions
{
    public class TransactionManager
    {
    }
}
