namespace Garmerel.Bundles
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Keeps every bundle loaded in this process in one static dictionary, keyed by url, version
    /// and crc joined as strings. Repeated requests reuse the loaded bundle instead of loading it
    /// again.
    /// </summary>
    public class DLCManager
    {

        /// <summary>
        /// 로드된 모든 애셋번들 Ref리스트
        /// </summary>
        private static Dictionary<string, AssetBundleReference> assetBundleRefs;

        /// <summary>
        /// DLCManager 클래스 정적 멤버변수 초기화
        /// </summary>
        static DLCManager()
        {
            assetBundleRefs = new Dictionary<string, AssetBundleReference>();
        }

        #region AssetBundleReference Class
        /// <summary>
        /// 받은 에셋 번들을 참조하는 클래스 정의
        /// 향후 애셋번들 캐시 관리를 위해 버전,CRC세팅
        /// </summary>
        private class AssetBundleReference
        {
            /// <summary>
            /// 받은 애셋번들을 레퍼런스화
            /// </summary>
            public AssetBundle assetBundle;

            /// <summary>
            /// 받은 애셋번들 버전
            /// </summary>
            public int version = 0;
            /// <summary>
            /// 받은 애셋 번들 CRC
            /// </summary>
            public uint crc = 0;

            /// <summary>
            /// 애셋번들 URL
            /// </summary>
            public string url;
            /// <summary>
            /// 생성자를 통해 전송받는 애셋번들의 url,crc,version을 보관및 AssetBundleRef를 초기화 한다.
            /// </summary>
            /// <param name="urlIn">다운을 받았던 번들의 URL</param>
            /// <param name="versionIn">다운을 받았던 번들의 VERSION</param>
            /// <param name="crcIn">다운을 받았던 번들의 CRC</param>
            public AssetBundleReference(string urlIn, int versionIn, uint crcIn)
            {
                url = urlIn;
                version = versionIn;
                crc = crcIn;
            }
        }
        #endregion

        #region Download&Load AssetBundle Methods


        /// <summary>
        /// 이미 로드한 번들을 반환함, 없으면 null
        /// </summary>
        /// <param name="url">다운을 받았던 번들의 URL</param>
        /// <param name="version">다운을 받았던 번들의 VERSION</param>
        /// <param name="crc">다운을 받았던 번들의 CRC</param>
        public static AssetBundle GetAssetBundle(string url, int version, uint crc)
        {
            string keyName = url + version + crc;
            AssetBundleReference abRef;

            // 로드한적이 있는 에셋번들이면 로드했던 번들을 리턴
            if (assetBundleRefs.TryGetValue(keyName, out abRef))
                return abRef.assetBundle;

            return null;
        }

        /// <summary>
        /// 애셋번들을 다운받습니다.(특정 원본 애셋만 골라서 읽음, )
        /// </summary>
        /// <param name="url">번들의 URL</param>
        /// <param name="version">번들의 Version</param>
        /// <param name="crc">번들의 CRC</param>
        /// <param name="name">읽고자 하는 원본 이름</param>
        /// <param name="callback">원본을 읽은 후 수행할 곳</param>
		public static IEnumerator DownloadAssetBundle(string url, int version, uint crc, string name, System.Action<Object> callback)
        {
            // The cache cannot be used until Caching.ready is true, so this checks once per frame
            // before touching it.
            while (!Caching.ready)
            {
                Debug.Log("Caching not ready");
                yield return null;
            }

            // 번들안에 있는 원본 참조
            Object result = null;
            string keyName = url + version + crc;

            // 이미 다운받은 번들
            if (GetAssetBundle(url, version, crc))
            {
                // 다운이 완료된 번들로 부터 원본을 참조
                AssetBundleRequest bundleRequest = GetAssetBundle(url, version, crc).LoadAssetAsync(name, typeof(Object));
                yield return bundleRequest;

                result = bundleRequest.asset;
            }
            // 아직 다운받지 않은 번들
            else
            {
                // 캐시나 웹으로 부터 주어진 url,버전, crc에 해당하는 번들을 다운로드
                using (WWW www = WWW.LoadFromCacheOrDownload(url, version, crc))
                {
                    yield return www;

                    // On failure nothing is stored and result stays null, so the callback receives
                    // null one frame later.
                    if (www.error != null)
                    {
                        Debug.LogWarning("LOAD CACHE WARNING: " + www.error);
                        yield return null;
                    }
                    else
                    {
                        // 다운로드 성공하였을때, 다운 받은 번들을 참조할 수 있게한다.
                        AssetBundleReference bundleRef = new AssetBundleReference(url, version, crc);
                        // Another coroutine for the same key may have loaded the bundle while this
                        // one downloaded it. The engine loads a bundle only once, so that one is
                        // used, and a bundle loaded here is stored before the asset load yields.
                        bundleRef.assetBundle = GetAssetBundle(url, version, crc);
                        if (bundleRef.assetBundle == null)
                        {
                            bundleRef.assetBundle = www.assetBundle;
                            assetBundleRefs.Add(keyName, bundleRef);
                        }

                        // 다운받은 번들로 부터 원본을 참조
                        AssetBundleRequest bundleRequest = bundleRef.assetBundle.LoadAssetAsync(name, typeof(Object));
                        yield return bundleRequest;

                        // 번들내부에 있는 원본 에셋을 받음
                        result = bundleRequest.asset;
                    }
                }
            }

            // 완료 콜백
            callback(result);
        }



        /// <summary>
        /// 캐시나 Web으로 부터 주어진 url,버전, crc에 해당하는 번들을 다운로드
        /// </summary>
        /// <param name="url">다운로드 경로</param>
        /// <param name="version">다운로드 버전</param>
        /// <param name="crc">다운로드 번들에 적용된 CRC</param>
        /// <param name="callback">요청번들 완료후 처리 후크(콜백)</param>
		public static IEnumerator DownloadAllAssetBundle(string url, int version, uint crc, System.Action<bool> callback)
        {
            while (!Caching.ready)
            {
                Debug.Log("Caching not ready");
                yield return null;
            }

            // Only loads the bundle and reads no asset. The callback gets true if the bundle was
            // already loaded or the download succeeded, and false on error.
            bool result = false;

            string keyName = url + version + crc; // Key
            if (GetAssetBundle(url, version, crc)) // 이미 다운받은 번들 체크
            {
                result = true;
            }
            // 아직 다운받지 않은 번들
            else
            {
                // 캐시나 Web으로 부터 주어진 url,버전, crc에 해당하는 번들을 다운로드
                using (WWW www = WWW.LoadFromCacheOrDownload(url, version, crc))
                {
                    yield return www;

                    if (www.error != null)
                    {
                        Debug.LogWarning("LOAD CACHE WARNING: " + www.error);
                        yield return null;
                    }

                    else
                    {
                        // 다운로드 성공하였을때, 다운 받은 번들을 참조할 수 있게한다.
                        AssetBundleReference bundleRef = new AssetBundleReference(url, version, crc);

                        bundleRef.assetBundle = www.assetBundle;

                        if (!assetBundleRefs.ContainsKey(keyName))
                        {
                            assetBundleRefs.Add(keyName, bundleRef);
                        }
                        result = true;
                    }
                }

            }

            callback(result);
        }

        #endregion

        #region AssetBundle UnLoad methods

        /// <summary>
        /// 애셋번들을 언로드한다.
        /// </summary>
        /// <param name="url">언로드할 번들의 URL</param>
        /// <param name="version">언로드할 번들의 VERSION</param>
        /// <param name="unloadAllObjects">번들에서 로드한 오브젝트도 함께 언로드할지 여부</param>
        public static void UnloadAssetBundle(string url, int version, bool unloadAllObjects)
        {
            // Stored keys also carry the crc, which is not passed here. The key is therefore found
            // by scanning for the first entry with the same url and version.
            string keyName = url + version;
            foreach (KeyValuePair<string, AssetBundleReference> pair in assetBundleRefs)
            {
                if (pair.Value.url == url && pair.Value.version == version)
                {
                    keyName = pair.Key;
                    break;
                }
            }
            AssetBundleReference abRef;

            if (assetBundleRefs.TryGetValue(keyName, out abRef))
            {
                // With unloadAllObjects false, objects already loaded from the bundle stay alive;
                // true destroys them too.
                abRef.assetBundle.Unload(unloadAllObjects);
                abRef.assetBundle = null;
                assetBundleRefs.Remove(keyName);
            }
        }

        /// <summary>
        /// 애셋번들 캐시를 완전히 지운다.
        /// </summary>
        public static void CleanCache()
        {
            Caching.CleanCache();
        }


        /// <summary>
        /// Asks the disk cache by url and version only. It says nothing about whether the bundle is
        /// loaded in assetBundleRefs.
        /// </summary>
        public static bool isCached(string url, int version)
        {
            return Caching.IsVersionCached(url, version);
        }

        #endregion


        /// <summary>
        /// Returns true when the name contains any entry of excludedPrefix anywhere, not only at
        /// its start. An empty list gives false.
        /// </summary>
        private static bool EntryBundle(string bundleItemName, List<string> excludedPrefix)
        {
            bool bFind = false;

            foreach (string prefix in excludedPrefix)
            {
                if (bundleItemName.Contains(prefix))
                {
                    bFind = true;
                    return bFind;
                }
                else
                {
                    bFind = false;
                }
            }

            return bFind;
        }
    }
}
