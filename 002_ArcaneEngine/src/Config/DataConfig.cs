namespace Arcane.Engine.Config
{

    /// <summary>
    /// 엔진의 데이터 로딩 구성 설정을 정의합니다.
    /// </summary>
    public class DataConfig
    {

        /// <summary>
        /// 맵 데이터 로딩 여부를 설정하거나 불러옵니다.
        /// </summary>
        public bool LoadMapData { get; set; }

        /// <summary>
        /// 맵 블록 데이터 로딩 여부를 설정하거나 불러옵니다.
        /// </summary>
        public bool LoadMapBlocks { get; set; }

        /// <summary>
        /// 아이템 데이터 로딩 여부를 설정하거나 불러옵니다.
        /// </summary>
        public bool LoadItemData { get; set; }

        /// <summary>
        /// 캐릭터 템플릿 데이터 로딩 여부를 설정하거나 불러옵니다.
        /// </summary>
        public bool LoadCharacterData { get; set; }
    }
}
