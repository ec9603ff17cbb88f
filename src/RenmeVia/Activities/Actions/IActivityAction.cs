/*
 * An action that runs with a LaunchIntent and returns a boolean outcome.
 */
namespace RenmeVia.Activities.Actions 
{
    public interface IActivityAction
    {
        bool Execute(LaunchIntent intent);
    }
}
