/*
 * Looks up localized strings and exposes them to data binding. Each lookup tries the registered
 * ResourceManager instances in the order they were added, using the culture last passed to
 * SetCulture. The constructor registers this instance as the binding resource object "i18n", so
 * bindings can read members as keys or invoke formatted lookups. It also registers two binding
 * methods, which turn enums and a second count into localized text. A key that no manager supplies
 * comes back as "?key?" and does not throw, so lookups made before any AddResources call return
 * that form.
 */
using QuaveRix.Extensions;
using MugenMvvmToolkit.Binding.Interfaces.Models;

using MugenMvvmToolkit.Binding.Models;
using MugenMvvmToolkit.Interfaces.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Text;

namespace QuaveRix.Services.Impl;

public class LocalizationManager : IDynamicObject, ILocalizationManager
{
    private const string ResourceName = "i18n";
    private static readonly string[] TimeKindKeys = { "SecondsShort", "MinutesShort", "HoursShort" };
    private readonly List<ResourceManager> resourceManagers = new();
    private CultureInfo currentCulture = CultureInfo.CurrentUICulture;

    public LocalizationManager()
    {
        MugenMvvmToolkit.Binding.BindingServiceProvider.ResourceResolver.AddObject(ResourceName,
            new BindingResourceObject(this, true), true);
        MugenMvvmToolkit.Binding.BindingServiceProvider.ResourceResolver.AddMethod("TimeToKindString",
            new BindingResourceMethod(TimeToKindString, typeof(string)), true);
        MugenMvvmToolkit.Binding.BindingServiceProvider.ResourceResolver.AddMethod("LocalizeEnum",
            new BindingResourceMethod(LocalizeEnum, typeof(string)), true);
    }

    private object LocalizeEnum(IList<Type> types, object[] args, IDataContext context)
    {
        // A null argument gives an empty string, so unbound enum values render as blank text.
        if (args[0] == null)
            return string.Empty;
        return GetString(args[0].EnumToResourceKey());
    }

    /// <summary>
    /// Splits a second count into seconds, minutes and hours, with the largest unit first and a
    /// trailing space. Zero gives an empty string. Units below the highest are kept even when zero,
    /// so 3600 gives "1 H 0 M 0 S ", using the localized unit texts.
    /// </summary>
    private string TimeToKindString(IList<Type> types, object[] args, IDataContext context)
    {
        var sb = new StringBuilder();

        // Unboxing needs the argument to be a boxed uint exactly; an int or long argument throws
        // InvalidCastException.
        uint remaining = (uint)args[0];
        // For example, 3725 gives 5 with remaining 62, then 2 with remaining 1, then 1 with carry
        // 0, which ends the loop.
        for (var i = 0; remaining > 0 && i < TimeKindKeys.Length; i++)
        {
            uint carry = remaining / 60;
            if (carry != 0)
                sb.Insert(0, $"{remaining - carry * 60} {GetString(TimeKindKeys[i])} ");
            else
            {
                // The highest unit reached takes the whole remainder, and there is nothing above
                // it to carry into.
                sb.Insert(0,$"{remaining} {GetString(TimeKindKeys[i])} ");
                break;
            }

            remaining = carry;
        }

        return sb.ToString();
    }


    /// <summary>
    /// Returning null gives bindings no subscription, so they are not told about later culture
    /// changes.
    /// </summary>
    public IDisposable? TryObserve(string member, IEventListener listener)
    {
        return null;
    }

    public void SetIndex(IList<object> indexes, IDataContext context)
    {
        throw new NotSupportedException();
    }

    public object GetIndex(IList<object> indexes, IDataContext context)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// A call named GetString with a single argument uses that argument as the key. Any other
    /// member name is itself the key, and the arguments, turned into strings, fill its format
    /// placeholders.
    /// </summary>
    public object InvokeMember(string member, IList<object> args, IList<Type> typeArgs, IDataContext context)
    {
        if (member == nameof(GetString) && args.Count == 1)
        {
            var key = args[0].ToString();
            if (args[0] is Enum e)
            {
                var type = e.GetType();
                // An enum value Color.Red becomes the key "Color_Red".
                key = type.Name + "_" + Enum.GetName(type, e);
            }

            return GetString(key);
        }

        var parameters = args.Select(a => a.ToString()).Cast<object>().ToArray();
        return GetString(member, parameters);
    }

    public void SetMember(string member, IList<object> args)
    {
        throw new NotSupportedException();
    }

    public object GetMember(string member, IList<object> args)
    {
        return GetString(member);
    }

    /// <summary>
    /// Only lookups made after this call use the new culture; strings already handed out stay as
    /// they are.
    /// </summary>
    public void SetCulture(CultureInfo cultureInfo)
    {
        currentCulture = cultureInfo;
    }

    public string GetString(string? key, params object[] parameters)
    {
        string? format = null;
        // The first manager that returns a non-null string wins. A manager whose resources are
        // missing for the culture is skipped, not fatal.
        foreach (var rm in resourceManagers)
            try
            {
                format = rm.GetString(key, currentCulture);
                if (format != null) break;
            }
            catch (MissingManifestResourceException)
            {
            }

        var str = format ?? "?" + key + "?";
        // Formatting runs only when arguments were given, so literal braces in an argument-free
        // resource stay untouched.
        if (parameters != null && parameters.Any()) str = string.Format(str, parameters);
        return str;
    }

    public void AddResources(ResourceManager resourceManager)
    {
        resourceManagers.Add(resourceManager);
    }
}
