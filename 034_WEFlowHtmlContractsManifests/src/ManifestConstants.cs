namespace WE.Flow.Html.Contracts.Manifests
{
    public class ManifestConstants
    {
        /// <summary>
        /// The default order sits just below ToolbarItemOrderMaxValue, so items with no explicit
        /// order sort after those that set one.
        /// </summary>
        public const int ToolbarItemOrderDefaultValue = 999999;
        /// <summary>
        ///   User has to be able to define orderers greater 999999 since they are used for the WorkingContext Bar on desktop devices
        ///   WorkingContext Order is limited to one million, all other components have to be less than that
        /// </summary>
        public const int ToolbarItemOrderMaxValue = 1000000;

        /// <summary>
        ///   Reserved custom order for menu toolbar items
        /// </summary>
        public const int ToolbarItemOrderHomeValue = 1;

        /// <summary>
        ///   Reserved custom order for Config toolbar items
        /// </summary>
        public const int ToolbarItemOrderConfigValue = int.MaxValue;
    }
}
