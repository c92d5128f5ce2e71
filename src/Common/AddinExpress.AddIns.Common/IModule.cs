using AddinExpress.MSO;

namespace AddinExpress.AddIns.Common
{
    /// <summary>
    /// A part of an add-in whose buttons EnableButtonsManager enables and disables.
    /// </summary>
    public interface IModule
    {
        void EnableButtons(bool enable);
    }

    /// <summary>
    /// The add-in module: its Excel events and the module itself.
    /// </summary>
    public interface IMainModule
    {
        ADXExcelAppEvents GetEvents();

        ADXAddinModule Instance { get; }
    }
}
