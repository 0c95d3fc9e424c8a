namespace DragonTigerFight
{
    public enum eRobotType
    {
        /// <summary>
        /// Zero, so a default-initialised robot type reads as None.
        /// </summary>
        None = 0,//无
        One = 1,//激进
        Two = 2,//稳中有优
        Three = 3,//保守
    }
}
