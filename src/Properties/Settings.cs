/*
 * Exposes a fixed set of label strings as application-scoped settings, read through the shared
 * Default instance. Each property reads the base indexer under its own name. The value comes from
 * the application's configuration file when that file has an entry for the name, and otherwise
 * from the DefaultSettingValue text. Application scope gives these settings no setters, and Save
 * does not write them, so they can only be changed in the configuration file.
 */
using System.Configuration;

namespace DTXEditor.Properties
{
    /// <summary>
    /// 编辑器界面上的选项文字，以默认值保存。
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that access from several threads is serialised; the
        /// cast is needed because the method returns the base type.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Labels for the grid granularity choices, from 自由 through 64分.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("自由")]
        public string 粒度_自由 => (string)this[nameof(粒度_自由)];
        [ApplicationScopedSetting, DefaultSettingValue("4分")]
        public string 粒度_小节4 => (string)this[nameof(粒度_小节4)];
        [ApplicationScopedSetting, DefaultSettingValue("8分")]
        public string 粒度_小节8 => (string)this[nameof(粒度_小节8)];
        [ApplicationScopedSetting, DefaultSettingValue("12分")]
        public string 粒度_小节12 => (string)this[nameof(粒度_小节12)];
        [ApplicationScopedSetting, DefaultSettingValue("16分")]
        public string 粒度_小节16 => (string)this[nameof(粒度_小节16)];
        [ApplicationScopedSetting, DefaultSettingValue("24分")]
        public string 粒度_小节24 => (string)this[nameof(粒度_小节24)];
        [ApplicationScopedSetting, DefaultSettingValue("32分")]
        public string 粒度_小节32 => (string)this[nameof(粒度_小节32)];
        [ApplicationScopedSetting, DefaultSettingValue("48分")]
        public string 粒度_小节48 => (string)this[nameof(粒度_小节48)];
        [ApplicationScopedSetting, DefaultSettingValue("64分")]
        public string 粒度_小节64 => (string)this[nameof(粒度_小节64)];
        /// <summary>
        /// Labels for the two time modes of the edit view.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("直线速度")]
        public string 编辑视图_时间模式_按直线速度 => (string)this[nameof(编辑视图_时间模式_按直线速度)];
        [ApplicationScopedSetting, DefaultSettingValue("等间隔时间")]
        public string 编辑视图_时间模式_按等间隔时间 => (string)this[nameof(编辑视图_时间模式_按等间隔时间)];
        /// <summary>
        /// Duration labels. The names start with an underscore because an identifier cannot begin
        /// with a digit, and in _0_5秒 and _0_25秒 the underscore takes the place of the decimal
        /// point.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("20秒")]
        public string _20秒 => (string)this[nameof(_20秒)];
        [ApplicationScopedSetting, DefaultSettingValue("10秒")]
        public string _10秒 => (string)this[nameof(_10秒)];
        [ApplicationScopedSetting, DefaultSettingValue("5秒")]
        public string _5秒 => (string)this[nameof(_5秒)];
        [ApplicationScopedSetting, DefaultSettingValue("3秒")]
        public string _3秒 => (string)this[nameof(_3秒)];
        [ApplicationScopedSetting, DefaultSettingValue("2秒")]
        public string _2秒 => (string)this[nameof(_2秒)];
        [ApplicationScopedSetting, DefaultSettingValue("1秒")]
        public string _1秒 => (string)this[nameof(_1秒)];
        [ApplicationScopedSetting, DefaultSettingValue("0.5秒")]
        public string _0_5秒 => (string)this[nameof(_0_5秒)];
        [ApplicationScopedSetting, DefaultSettingValue("0.25秒")]
        public string _0_25秒 => (string)this[nameof(_0_25秒)];
        /// <summary>
        /// Key-sound labels: soft, heavy and three masking variants.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("轻音")]
        public string KeySound_轻音 => (string)this[nameof(KeySound_轻音)];
        [ApplicationScopedSetting, DefaultSettingValue("重音")]
        public string KeySound_重音 => (string)this[nameof(KeySound_重音)];
        [ApplicationScopedSetting, DefaultSettingValue("掩盖音敲击")]
        public string KeySound_掩盖音敲击 => (string)this[nameof(KeySound_掩盖音敲击)];
        [ApplicationScopedSetting, DefaultSettingValue("掩盖音放开")]
        public string KeySound_掩盖音放开 => (string)this[nameof(KeySound_掩盖音放开)];
        [ApplicationScopedSetting, DefaultSettingValue("掩盖音重复敲击")]
        public string KeySound_掩盖音重复敲击 => (string)this[nameof(KeySound_掩盖音重复敲击)];
        /// <summary>
        /// Beam labels. Each start label names a note from 符1 to 符3 and one of its halves, next to
        /// the end, middle and 短5连符 labels.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("符杠结束")]
        public string Beam_结束 => (string)this[nameof(Beam_结束)];
        [ApplicationScopedSetting, DefaultSettingValue("符杠开始 符1左半边")]
        public string Beam_开始_符1左半边 => (string)this[nameof(Beam_开始_符1左半边)];
        [ApplicationScopedSetting, DefaultSettingValue("符杠开始 符1右半边")]
        public string Beam_开始_符1右半边 => (string)this[nameof(Beam_开始_符1右半边)];
        [ApplicationScopedSetting, DefaultSettingValue("符杠开始 符2左半边")]
        public string Beam_开始_符2左半边 => (string)this[nameof(Beam_开始_符2左半边)];
        [ApplicationScopedSetting, DefaultSettingValue("符杠开始 符2右半边")]
        public string Beam_开始_符2右半边 => (string)this[nameof(Beam_开始_符2右半边)];
        [ApplicationScopedSetting, DefaultSettingValue("符杠开始 符3左半边")]
        public string Beam_开始_符3左半边 => (string)this[nameof(Beam_开始_符3左半边)];
        [ApplicationScopedSetting, DefaultSettingValue("符杠开始 符3右半边")]
        public string Beam_开始_符3右半边 => (string)this[nameof(Beam_开始_符3右半边)];
        [ApplicationScopedSetting, DefaultSettingValue("短5连符")]
        public string Beam_短5连符 => (string)this[nameof(Beam_短5连符)];
        [ApplicationScopedSetting, DefaultSettingValue("符杠中间")]
        public string Beam_中间 => (string)this[nameof(Beam_中间)];
        /// <summary>
        /// Link-line labels for the two WAV/BMP choices.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("WAV/BMP无效果")]
        public string LinkLine_WAV_BMP无效果 => (string)this[nameof(LinkLine_WAV_BMP无效果)];
        [ApplicationScopedSetting, DefaultSettingValue("WAV/BMP新增差分")]
        public string LinkLine_WAV_BMP新增差分 => (string)this[nameof(LinkLine_WAV_BMP新增差分)];
        /// <summary>
        /// Hand labels: left, right and right reversed.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("左手")]
        public string 左右手_左手 => (string)this[nameof(左右手_左手)];
        [ApplicationScopedSetting, DefaultSettingValue("右手")]
        public string 左右手_右手 => (string)this[nameof(左右手_右手)];
        [ApplicationScopedSetting, DefaultSettingValue("右手反转")]
        public string 左右手_右手反转 => (string)this[nameof(左右手_右手反转)];
        /// <summary>
        /// Stem-direction labels.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("通常")]
        public string 符杆方向_通常 => (string)this[nameof(符杆方向_通常)];
        [ApplicationScopedSetting, DefaultSettingValue("上")]
        public string 符杆方向_上 => (string)this[nameof(符杆方向_上)];
    }
}
