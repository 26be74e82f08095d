namespace Arcane.Engine.Config
{
    using System;

    /// <summary>
    /// 엔진 가동에 필요한 게임 데이터 설정을 정의합니다.
    /// </summary>
    public class GameConfig
    {
        private string _GameData;

        /// <summary>
        /// 게임 데이터 구성 파일 경로를 설정하거나 불러옵니다.
        /// 상대 경로는 실행 디렉토리 경로를 기준으로 절대 경로로 변환됩니다.
        /// </summary>
        public string GameData
        {
            get
            {
                return _GameData;
            }
            set
            {
                // The path is converted when assigned, so the getter always returns the stored
                // form. The application's base directory is the root.
                _GameData = value
                    .ToAbsolutePath(AppDomain.CurrentDomain.BaseDirectory
                    .ToEscapedString("\\"));
            }
        }
    }
}
