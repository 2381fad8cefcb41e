/*
 * Internal contract that exposes one StepFinished event of plain EventHandler type.
 */
using System;

namespace Nortetec.Interfaces
{
    interface IOnboarding
    {
        event EventHandler StepFinished;
    }
}
