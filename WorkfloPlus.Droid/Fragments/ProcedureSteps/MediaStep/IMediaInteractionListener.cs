/*
 * Media step callbacks that open a file by path, or delete or cancel a resource by id.
 */
using System;

namespace WorkfloPlus.Droid.Fragments.ProcedureSteps.MediaStep
{
    public interface IMediaInteractionListener
    {
        void OpenFile(string resourcePath);
        void DeleteResource(Guid resourceId);
        void CancelProcessing(Guid resourceId);
    }
}
