// Stand-in for the user-management module's user settings (Lordetro.Em2s.Application.Settings): settings kept in memory.
using System.Collections.Concurrent;

namespace Lordetro.Em2s.Application.Settings;

public interface IUserSettingsService
{
    UserSettings GetUserSettings(string user, Guid categoryId);
}

public class InMemoryUserSettingsService : IUserSettingsService
{
    readonly ConcurrentDictionary<(string, Guid), UserSettings> settings = new();

    public UserSettings GetUserSettings(string user, Guid categoryId) => settings.GetValueOrDefault((user, categoryId));

    public void SaveUserSettings(string user, Guid categoryId, UserSettings userSettings) => settings[(user, categoryId)] = userSettings;
}

public class UserSettings(object settings)
{
    public T GetSettings<T>() where T : new() => settings is T typed ? typed : new T();
}

public class CultureUserSettings
{
    public string LanguageCode { get; set; }
}

public static class UserSettingsCategories
{
    public static class CultureUserSettingsCategories
    {
        public static Guid Id { get; } = new("3f1c2a9e-8b4d-4e6a-9c1f-2d7e5b8a0c41");
    }
}
