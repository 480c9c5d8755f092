/*
 * Declares delegate signatures for getting and setting members, creating instances, parsing from
 * strings, boxing values and adding items to collections or dictionaries.
 */
namespace Dalbeto.Maui.Dalbeto_Maui_XamlTypeInfo;

internal delegate void Setter(object instance, object value);
internal delegate object Getter(object instance);
internal delegate object Activator();
internal delegate object CreateFromStringMethod(string args);
internal delegate object BoxInstanceMethod(object instance);
internal delegate void AddToCollection(object instance, object item);
internal delegate void AddToDictionary(object instance, object key, object item);
