/*
 * Fetches news entries from the server once per run, keeps them in a static dictionary keyed by
 * id, and downloads their images into a static sprite cache. CheckForNews fills s_News and then
 * calls LoadSprites, which starts one LoadSprite coroutine per image path; LoadSprite builds a URL
 * from a configured prefix and stores the finished sprite. IsNewNewsFound raises alerts for unread
 * entries, and MarkNewsRead sets an entry's read flag once the server replies. Callers can poll
 * AllSpritesLoaded before fetching images through GetSprite.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using ServerObjects;
using UnityEngine;
using UnityEngine.UI;

public partial class NewsManager : Singleton<NewsManager> 
{
    /// <summary>
    /// Set before any other work, so every later call to CheckForNews returns at once without
    /// invoking its onComplete, even when the first call stopped at the level check.
    /// </summary>
    private static bool s_DoOnce = false;
    private static int s_PendingImageLoads = 0;
    /// <summary>
    /// Maps an image path to its sprite; a path maps to null while its download is pending or after
    /// it failed.
    /// </summary>
    private static Dictionary<string, Sprite> s_Sprites = new Dictionary<string, Sprite>();

    public static void CheckForNews(Action onComplete = null)
    {
        if (s_DoOnce == true)
        {
            return;
        }

        s_DoOnce = true;
        if(BlitzHelper.currentUser.GetLevel() < GSLevelUnlock.ByFeature("mail"))
        {
            if(onComplete != null)
                onComplete();
            return;
        }
        // Prefers the saved language setting and falls back to the system language's enum name,
        // such as "English".
        string language = PlayerPrefs.GetString("I2 Language",string.Empty);
        if (string.IsNullOrEmpty(language))
        {
            language = Application.systemLanguage.ToString();
        }
        // Replaced before the request is sent, so GetNews returns an empty list rather than null
        // while the reply is pending.
        s_News = new Dictionary<string, News>();

        ServerManager.Instance.SendMSG_GetNews(language, ((ServerObj_Response resp) =>
        {
            if (resp == null)
            {
                if (onComplete != null)
                    onComplete();
                return;
            }
            if (resp.news != null)
            {
                for (int i = 0; i < resp.news.Length; i++)
                {
                    // With repeated ids the first entry is kept and later ones are only logged.
                    if (s_News.ContainsKey(resp.news[i].id))
                    {
                        Debug.Log(System.String.Format("Attempting to add duplicate key to News dictionary: {0}", resp.news[i].id));
                    }
                    else
                    {
                        s_News.Add(resp.news[i].id, resp.news[i]);
                    }
                }

                // Downloads only start here, before onComplete runs, so images may still be
                // loading when the callback fires.
                NewsManager.Instance.LoadSprites();

                if (onComplete != null)
                    onComplete();
            }
            else
            {
                if (onComplete != null)
                    onComplete();
            }
        }));
    }

    public static List<News> GetNews()
    {
        if (s_News == null)
        {
            return null;
        }
        List<News> news = new List<News>();
        news.AddRange(s_News.Values);

        return news;
    }

    public static News GetNewsByID(string id)
    {
        if (s_News == null)
        {
            return null;
        }
        if (s_News.ContainsKey(id) == true)
        {
            return s_News[id];
        }

        return null;
    }

    public static bool IsNewNewsFound()
    {
        //So to avoid "memory leaks" the notification needs a clear all that
        AlertManager.Get().ClearNotifications(AlertManager.AlertType.New, AlertManager.AlertCategory.News, true);
        bool bFound = false;
        
        if (s_News == null)
        {
            return bFound;
        }
        
        foreach (var item in s_News.Values)
        {
            if (item.isRead == false)
            {
                // Notify runs once per unread entry, so three unread items raise three alerts
                // after the clear above.
                AlertManager.Notify(0, 1, AlertManager.AlertType.New, AlertManager.AlertCategory.News);
                bFound = true;
            }
        }
        return bFound;
    }

    public static void MarkNewsRead(string id)
    {
        if (s_News.ContainsKey(id) == true)
        {
            if (s_News[id].isRead == false)
            {
                //mark it as read on the server and then locally
                ServerManager.Instance.SendMSG_NewsRead(new string[]{ id }, ((ServerObj_Response resp) => 
                {
                    // The local flag changes only when the server callback runs, so the entry
                    // stays unread locally until then.
                    s_News[id].isRead = true;
                }));
            }
        }
    }

    public void LoadSprites()
    {
        bool doDownload = true;

        // A value of zero or more turns on the limit; otherwise every non-bundled entry's images
        // are requested.
        bool restrictDownloads = GSProperties.ByIdAsInt("limitNewsDownloads") >= 0;
        if(s_News != null)
        {
            foreach (var news in s_News.Values)
            {
                // LoadSprite sets m_DownloadedImage before its first yield, which runs inside
                // StartCoroutine, so once any entry starts a fresh download every later entry is
                // skipped; that entry's three images all start, since doDownload is read once per
                // entry.
                if(restrictDownloads)
                     doDownload = !m_DownloadedImage;
                if (news.bundled)
                {
                    continue;
                }

                if(doDownload)
                {
                    if (string.IsNullOrEmpty(news.mainImage) == false)
                    {
                        StartCoroutine(LoadSprite(news.mainImage));
                    }

                    if (string.IsNullOrEmpty(news.moreInfoImage) == false)
                    {
                        StartCoroutine(LoadSprite(news.moreInfoImage));
                    }

                    if (string.IsNullOrEmpty(news.shopPackItemMain) == false)
                    {
                        StartCoroutine(LoadSprite(news.shopPackItemMain));
                    }
                }
            }
        }
    }
    private IEnumerator LoadSprite(string path)
    {
        if (s_Sprites.ContainsKey(path) == true)
        {
            yield break;
        }
        m_DownloadedImage = true;
        string prefix = GSProperties.ByIdAsString("news url prefix");
        if (string.IsNullOrEmpty(prefix))
        {
            Debug.LogWarning("[NewsManager] url prefix for news images is null or empty. Check static data.");
        }
        string fullUrl = string.Format("{0}{1}", prefix, path);
        
        WWW webImg = new WWW(fullUrl);
        // The null placeholder goes in before the yield, so a second request for the same path
        // made while this one is in flight stops at the ContainsKey check.
        s_Sprites.Add(path, null);
        float time = Time.time;
        // Paired with the decrement after the yield; AllSpritesLoaded reads this count.
        s_PendingImageLoads += 1;
        
        yield return webImg;
        float loadTime = Time.time - time;
        s_PendingImageLoads -= 1;
        
        Debug.Log(string.Format("[NewsManager] Image loaded, remainging image loads = {0}, load time = {1} seconds", s_PendingImageLoads, loadTime));
        
        if (string.IsNullOrEmpty(webImg.error))
        {
            //Make the texture here to avoid the extra checking issue
            Texture2D texture = webImg.texture;
            // The rect covers the whole texture, and pivot Vector2.zero puts the sprite's origin
            // at its bottom-left corner.
            Sprite newSprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
            newSprite.name = "news";

            if (newSprite != null)
            {
                s_Sprites[path] = newSprite;
            }
        }
        else
        {
            // The null placeholder stays, so this path is not requested again and GetSprite keeps
            // returning null for it.
            Debug.Log("[NewsManager] Error loading image from URL:" + webImg.error);
        }
    }

    public static bool AllSpritesLoaded()
    {
        if (s_PendingImageLoads > 0)
        {
            return false;
        }
        return true;
    }

    public Sprite GetSprite(string path)
    {
        Sprite sprite = null;
        // Unknown, pending and failed paths all come back as null.
        s_Sprites.TryGetValue(path,out sprite);

        return sprite;
    }
}
