/*
 * Pairs a Deleting event with a WillDelete method for objects that announce their deletion.
 */
using System;

namespace Gallelio.InspectR.Services.Data
{
    public interface INotifyOnDelete
    {
        event EventHandler Deleting;
        void WillDelete();
    }
}
