namespace IxveLor.Logic.Models
{
    // The property name is the on-disk key; renaming it orphans every existing settings.json.
    public sealed class UserPreferences
    {
        // Absent key = never explicitly set, so the shipped default applies
        public bool? IsSoundEnabled { get; set; }
    }
}
