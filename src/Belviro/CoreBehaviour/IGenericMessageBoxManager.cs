/*
 * Shows a message box and returns a nullable Guid, which is then passed to IsStillShowing and
 * GetResult to poll that box.
 */
using System;

namespace Belviro.CoreBehaviour
{
    public interface IGenericMessageBoxManager
    {
        Guid? Show(string title, string message, GenericMessageBoxTypes typeOfMessageBox, GenericMessageBoxResult defaultResult);

        bool IsStillShowing(Guid id);
        
        GenericMessageBoxResult GetResult(Guid id);
    }
}
