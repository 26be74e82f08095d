namespace Arcane.Engine.Config
{
    using System.Text;

    /// <summary>
    /// 엔진의 구성 설정을 정의합니다.
    /// </summary>
    public sealed class EngineConfig : iEngineConfig
    {
        /// <summary>
        /// Caches the Encoding resolved from DefaultEncoding, so the name is looked up only once.
        /// </summary>
        private Encoding _Encoding;

        /// <summary>
        /// 기본 인코딩 코드 페이지 번호를 설정하거나 불러옵니다. 코드 페이지를 정의하려면 '[http://msdn.microsoft.com/en-us/library/windows/desktop/dd317756(v=vs.85).aspx]'에 방문하십시오.
        /// </summary>
        public string DefaultEncoding { get; set; }

        Encoding iEngineConfig.Encoding
        {
            // Resolved on first read and kept, so later changes to DefaultEncoding have no effect.
            // A null or unknown name makes GetEncoding throw here, not at load.
            get { return _Encoding ?? (_Encoding = Encoding.GetEncoding(DefaultEncoding)); }
        }

        /// <summary>
        /// 엔진 가동에 필요한 서비스에 대한 설정을 정의합니다.
        /// </summary>
        public ServiceConfig Service { get; set; }

        iServiceConfig iEngineConfig.Service
        {
            get { return this.Service; }
        }

        /// <summary>
        /// 엔진 가동에 필요한 데이터베이스 정보를 정의합니다.
        /// </summary>
        public DatabaseConfig Database { get; set; }

        iDatabaseConfig iEngineConfig.Database
        {
            get { return this.Database; }
        }

        /// <summary>
        /// 데이터 로딩 설정을 정의합니다.
        /// </summary>
        public DataConfig Data { get; set; }

        DataConfig iEngineConfig.Data
        {
            get { return this.Data; }
        }

        /// <summary>
        /// 게임 데이터 가동에 필요한 설정을 정의합니다.
        /// </summary>
        public GameConfig Game { get; set; }

        GameConfig iEngineConfig.Game
        {
            get { return this.Game; }
        }
    }
}
