namespace DTXEditor.Source
{
    /// <summary>
    /// 音符长度
    /// </summary>
    public enum EDuration
    {
        /// <summary>
        /// 标准音符长度,基础长度
        /// </summary>
        Normal = 8,

        /// <summary>
        /// 全音符
        /// </summary>
        Whole = 32,

        /// <summary>
        /// 二分音符
        /// </summary>
        Half = 16,

        /// <summary>
        /// 四分音符
        /// </summary>
        Quarter = 8,

        /// <summary>
        /// 八分音符
        /// </summary>
        Eighth = 4,

        /// <summary>
        /// 十六分音符
        /// </summary>
        Sixteenth = 2,

        /// <summary>
        /// 三十二分音符
        /// </summary>
        ThirtySecond = 1,

        /// <summary>
        /// 未知长度
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// 装饰音
        /// </summary>
        GraceNote = -1
    }
}
