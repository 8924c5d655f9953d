/*
 * Supplies Russian or English UI text for network actions, trial limits, ISP presets, the home
 * status panel, health notices and error guidance. The language is checked again each time a
 * property is read, so text follows a language switch and nothing is cached. Many strings are
 * composite format templates whose {n} placeholders callers fill, for example with string.Format.
 * FilterModeLabels builds option lists that pair enum values with labels from the shared string
 * catalog, and it rebuilds them on every call.
 */
using System.Collections.Generic;
using Detour.Models.App;

namespace Detour.Core.Localization;

public static class FeatureCopy
{
    /// <summary>
    /// This is true only for Russian, so any other language gets the English branch. Before
    /// LocalizationServiceHolder.Initialize runs, the holder reports Russian, so early reads return
    /// Russian text.
    /// </summary>
    private static bool Ru => LocalizationServiceHolder.Language == AppLanguage.Russian;

    public static class Network
    {
        public static string NoActiveAdapter => Ru ? "Нет активного сетевого адаптера." : "No active network adapter.";
        /// <summary>
        /// {0} and {1} take two DNS values and {2} the adapter count. For example, a count of 2
        /// gives "set on 2 adapter(s)".
        /// </summary>
        public static string DnsSetOk => Ru ? "DNS {0}/{1} задан для {2} адаптера(ов). Соединение может кратков пропасть." : "DNS {0}/{1} set on {2} adapter(s). Connection may briefly drop.";
        /// <summary>
        /// {0} is the number of adapters switched back to DHCP.
        /// </summary>
        public static string DnsDhcpOk => Ru ? "DNS возвращён к DHCP на {0} адаптере(ах)." : "DNS restored to DHCP on {0} adapter(s).";
        public static string DnsDhcpFail => Ru ? "Не удалось вернуть DNS к DHCP." : "Could not restore DNS to DHCP.";
        public static string FlushDnsOk => Ru ? "Кэш DNS очищен." : "DNS cache flushed.";
        /// <summary>
        /// {0} is the adapter count, the same as in Ipv6EnabledOk.
        /// </summary>
        public static string Ipv6DisabledCount => Ru ? "IPv6 отключён на {0} адаптере(ах)." : "IPv6 disabled on {0} adapter(s).";
        public static string Ipv6EnabledOk => Ru ? "IPv6 включён на {0} адаптере(ах)." : "IPv6 enabled on {0} adapter(s).";
        public static string CommandTimeout => Ru ? "Команда сети зависла — попробуйте ещё раз." : "Network command timed out — try again.";
        public static string DisableIpv6 => Ru ? "Отключить IPv6" : "Disable IPv6";
        public static string EnableIpv6 => Ru ? "Включить IPv6" : "Enable IPv6";
        /// <summary>
        /// Both branches give the same text with a fixed address, so changing the address means
        /// editing both literals.
        /// </summary>
        public static string SetDns => Ru ? "DNS 1.1.1.1" : "DNS 1.1.1.1";
        public static string RestoreDns => Ru ? "DNS провайдера" : "Provider DNS";
        public static string FlushDns => Ru ? "Сбросить DNS" : "Flush DNS";
        public static string TunersTitle => Ru ? "Быстрые сетевые действия" : "Quick network actions";
        /// <summary>
        /// This hint goes with TunersTitle for the block of the three actions above.
        /// </summary>
        public static string TunersHint => Ru
            ? "Помогает, когда стратегии ок, но ломает IPv6 или «левый» DNS."
            : "Helps when strategies look fine but IPv6 or DNS is the real issue.";
    }

    public static class Trial
    {
        /// <summary>
        /// {0} is the number of auto-pick runs the trial allows.
        /// </summary>
        public static string AutoPickLimit => Ru
            ? "В пробном периоде доступно только {0} запуска автоподбора. Активируйте подписку."
            : "Trial allows only {0} auto-pick runs. Please activate a subscription.";

        /// <summary>
        /// {0} is the daily allowance in hours. BypassRemaining below takes the remaining minutes
        /// instead.
        /// </summary>
        public static string BypassDailyLimit => Ru
            ? "Пробный лимит обхода на сегодня исчерпан ({0} ч). Активируйте подписку или попробуйте завтра."
            : "Trial bypass time for today is used up ({0} h). Activate a subscription or try again tomorrow.";

        public static string BypassRemaining => Ru
            ? "Пробный обход: осталось ~{0} мин сегодня"
            : "Trial bypass: ~{0} min left today";
    }

    /// <summary>
    /// Names and hints of the ISP presets on the Bypass page (ProviderProfileService).
    /// </summary>
    public static class Providers
    {
        /// <summary>
        /// Each preset has a Name and a Hint property, so adding a preset means adding both.
        /// </summary>
        public static string AnyName => Ru ? "Любой провайдер" : "Any provider";
        public static string AnyHint => Ru ? "Общие стратегии, подходят большинству" : "General strategies that suit most providers";
        public static string MgtsName => Ru ? "МГТС" : "MGTS";
        public static string MgtsHint => Ru ? "Стратегии для оптики МГТС" : "Strategies for MGTS fibre";
        public static string MobileName => Ru ? "Мобильный интернет" : "Mobile internet";
        public static string MobileHint => Ru ? "Альтернативные стратегии для мобильных сетей" : "Alternative strategies for mobile networks";
    }

    public static class Home
    {
        public static string LiveStatusTitle => Ru ? "Что чинит сейчас" : "What's working now";
        /// <summary>
        /// {0} takes the measured round-trip time. The unit is part of the template, so callers
        /// pass only the number.
        /// </summary>
        public static string PingMs => Ru ? "{0} мс" : "{0} ms";
        /// <summary>
        /// {0} takes text for when the last check ran.
        /// </summary>
        public static string CheckedAt => Ru ? "проверка {0}" : "checked {0}";
        public static string Checking => Ru ? "Проверка…" : "Checking…";
        public static string Unavailable => Ru ? "Недоступно" : "Unavailable";
        /// <summary>
        /// Both languages use the same literal.
        /// </summary>
        public static string Ok => Ru ? "OK" : "OK";
    }

    public static class Health
    {
        /// <summary>
        /// The message names two specific services, so it only fits checks that cover those
        /// services.
        /// </summary>
        public static string Recovered => Ru
            ? "Связь восстановлена: Discord и YouTube снова доступны."
            : "Connectivity restored: Discord and YouTube are reachable again.";

        /// <summary>
        /// {0} takes the text listing which checks failed.
        /// </summary>
        public static string PartialLoss => Ru ? "Частичные сбои: {0}" : "Partial issues: {0}";
    }

    public static class Errors
    {
        /// <summary>
        /// These are labels for guide buttons. They are separate from Network.DisableIpv6 and
        /// SetDns, so the error guide can word the same actions differently.
        /// </summary>
        public static string GuideTitle => Ru ? "Что делать" : "What to do";
        public static string OpenDiagnostics => Ru ? "Диагностика" : "Diagnostics";
        public static string RunQuickFix => Ru ? "Умная настройка" : "Smart setup";
        public static string DisableIpv6Action => Ru ? "Отключить IPv6" : "Disable IPv6";
        public static string SetDnsAction => Ru ? "Поставить DNS 1.1.1.1" : "Set DNS 1.1.1.1";
        public static string OpenLicense => Ru ? "Подписка" : "Subscription";

        /// <summary>
        /// The guide entries below come in Title/Text pairs, one pair per problem.
        /// </summary>
        public static string LicenseTitle => Ru ? "Нужна подписка" : "Subscription needed";
        public static string LicenseText => Ru
            ? "Пробный период или подписка закончились, либо исчерпан дневной лимит. Активируйте подписку."
            : "The trial or subscription has ended, or today's trial time is used up. Activate a subscription.";
        public static string StrategyTitle => Ru ? "Сайты всё ещё не открываются" : "Sites still don't open";
        public static string StrategyText => Ru
            ? "Запустите умную настройку или автоподбор: они пробуют стратегии по очереди и оставляют рабочую."
            : "Run Smart setup or auto-pick: they try the strategies one by one and keep one that works.";
        public static string Ipv6Title => Ru ? "Работает, потом пропадает" : "Works, then drops";
        public static string Ipv6Text => Ru
            ? "Часть трафика может идти по IPv6 в обход стратегии. Отключите IPv6 и проверьте снова."
            : "Some traffic may go over IPv6 past the strategy. Disable IPv6 and check again.";
        public static string DnsTitle => Ru ? "Сайт не находится" : "A site doesn't resolve";
        /// <summary>
        /// The advice asks for two steps, setting DNS and then flushing the cache, which match
        /// Network.SetDns and Network.FlushDns.
        /// </summary>
        public static string DnsText => Ru
            ? "DNS провайдера может отдавать заглушку. Поставьте DNS 1.1.1.1 и сбросьте кэш DNS."
            : "The provider's DNS may return a block page address. Set DNS 1.1.1.1 and flush the DNS cache.";
        public static string DiagnosticsTitle => Ru ? "Непонятно, что не так" : "Not sure what's wrong";
        public static string DiagnosticsText => Ru
            ? "Запустите диагностику: она проверит драйвер, службы, прокси, DNS и доступность сайтов."
            : "Run the diagnostics: they check the driver, services, proxy, DNS and each site's reachability.";
    }
}

public static class FilterModeLabels
{
    /// <summary>
    /// This is read again on each access, so the labels come from the catalog that is current when
    /// a Get method is called.
    /// </summary>
    private static FilterStrings F => LocalizationServiceHolder.Strings.Filters;

    /// <summary>
    /// A new list is built on each call, and its entry order is the order the options are offered
    /// in.
    /// </summary>
    public static IReadOnlyList<EnumOption<Detour.Models.Zapret.GameFilterMode>> GetGameFilterOptions() =>
    [
        new(Detour.Models.Zapret.GameFilterMode.Disabled, F.GameDisabled),
        new(Detour.Models.Zapret.GameFilterMode.TcpAndUdp, F.GameTcpUdp),
        new(Detour.Models.Zapret.GameFilterMode.TcpOnly, F.GameTcpOnly),
        new(Detour.Models.Zapret.GameFilterMode.UdpOnly, F.GameUdpOnly)
    ];

    public static IReadOnlyList<EnumOption<Detour.Models.Zapret.IpsetFilterMode>> GetIpsetOptions() =>
    [
        new(Detour.Models.Zapret.IpsetFilterMode.Loaded, F.IpsetLoaded),
        new(Detour.Models.Zapret.IpsetFilterMode.None, F.IpsetNone),
        new(Detour.Models.Zapret.IpsetFilterMode.Any, F.IpsetAny)
    ];

    public static IReadOnlyList<EnumOption<AppTheme>> GetThemeOptions() =>
    [
        new(AppTheme.Dark, F.ThemeDark),
        new(AppTheme.Light, F.ThemeLight),
        new(AppTheme.System, F.ThemeSystem),
        new(AppTheme.Amoled, "AMOLED")
    ];

    /// <summary>
    /// Each language is labelled from the current catalog, so a language's name is shown in the
    /// active language.
    /// </summary>
    public static IReadOnlyList<EnumOption<AppLanguage>> GetLanguageOptions() =>
    [
        new(AppLanguage.Russian, F.LanguageRussian),
        new(AppLanguage.English, F.LanguageEnglish)
    ];
}
