/*
 * Lets an in-job child report the top position of its asset view.
 */
namespace WorkfloPlus.Droid.Fragments.ProcedureSteps
{
    public interface IInJobChild
    {
        float GetTopOfAssetView();
    }
}
