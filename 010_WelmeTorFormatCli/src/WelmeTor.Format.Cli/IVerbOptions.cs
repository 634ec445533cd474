/*
 * Defines the contract each command-line verb implements to run itself.
 */
namespace WelmeTor.Format.Cli
{
    interface IVerbOptions
    {
        int Consume();
    }
}
