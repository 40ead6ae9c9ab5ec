// SharedClasses is used unqualified by files that do not import it, and GameSettings is used from
// namespace SharedClasses and the global namespace, where Arranger.GameSettings is not in scope.
global using SharedClasses;
global using GameSettings = Arranger.GameSettings;

// Namespaces that files import but that hold no types.
namespace SharedClasses.GameScreenSystem { }
namespace SharedClasses.Profiles { }
namespace SharedClasses.ScreenSystem { }
namespace SharedClasses.Serialization { }
namespace SharedClasses.SerializationHelpers { }
namespace SharedClasses.Sprites { }
namespace SharedClasses.TouchHandlers { }
namespace SharedClasses.IAPSystem { }
namespace SharedClasses.Input { }
namespace SharedClasses.NotificationManagement { }
namespace SharedClasses.Webserviceclasses.ServerResponses.UserResponses { }
namespace SharedClasses.Webserviceclasses.ServiceHelper { }
namespace SharedClasses.GameTimer { }
namespace SharedClasses.GameUtils { }
namespace Arranger.GameOptions { }
namespace BriteTo_ArrangerGame.CompanyLogoScreens { }
