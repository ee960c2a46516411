/*
 * Model controller that raises a request to open details and updates its image asynchronously and
 * cancellably.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;

namespace Script.UI_Script.Toolkit.Controllers
{
    public interface IModelController
    {
        event Action OpenDetailsRequested;

        UniTask UpdateImage(CancellationToken cancellationToken);
    }
}
