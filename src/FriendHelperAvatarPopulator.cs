/*
 * Shows a friend helper's name and profile picture, loading the picture asynchronously behind a
 * spinner.
 */
using MelriLor.Core;
using MM.Online;
using MelriLor.FenbeLio;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class FriendHelperAvatarPopulator : MonoBehaviour
{
    [SerializeField]
    private Image m_profilePicture;

    [SerializeField]
    private GameObject m_loadingSpinner;

    [SerializeField]
    private Text m_userNameText;

    public FriendMonster CurrentHelper { get; private set; }

    public void Populate(FriendMonster friend)
    {
        // Repeated calls with the same friend do nothing, so the picture isn't requested again.
        if (CurrentHelper != friend)
        {
            CurrentHelper = friend;

            m_profilePicture.gameObject.SetActive(false);
            m_loadingSpinner.SetActive(true);

            // friend must not be null, because its FenbelioFriend is read here.
            m_userNameText.text = CurrentHelper.FenbelioFriend.Name;

            // The name is set at once; the picture appears only after the coroutine's request
            // completes.
            StartCoroutine(GetFriendPortrait(CurrentHelper.FenbelioFriend));
        }
    }

    private IEnumerator GetFriendPortrait(User friend)
    {
        FacebookRequestPicture request = FacebookAPI.GetFacebookPicture(friend);
        yield return request;

        // On failure the spinner stays visible and the picture stays hidden.
        if (request.IsSuccessful)
        {
            m_loadingSpinner.SetActive(false);
            m_profilePicture.gameObject.SetActive(true);

            // The sprite covers the whole downloaded texture, with its pivot at the centre.
            Sprite sprite = Sprite.Create(request.Picture, new Rect(0, 0, request.Picture.width, request.Picture.height), new Vector2(0.5f,0.5f));

            m_profilePicture.sprite = sprite;
        }
    }
}
