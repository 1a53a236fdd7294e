using UnityEngine;

/// <summary>
/// A bundle of tags: interacting offers a choice between tagging everything and using the map.
/// Tagging everything places the tags and takes the bundle out of the world; using the map
/// leaves it where it is.
/// </summary>
public class TagBundle : Interactable
{
    public string title = "tags.title";
    public string tagEverythingOption = "tags.tagEverything";
    public string useTheMapOption = "tags.useTheMap";

    void OnEnable() { RefreshFromProgress(); }

    public override void RefreshFromProgress()
    {
        // Once the tags are placed, the bundle stays out of the world on reload.
        if (GameProgress.TagsPlaced) gameObject.SetActive(false);
    }

    public override void Interact(PlayerCarry player)
    {
        // Set on opening the menu, whichever option is then picked.
        GameProgress.TagsViewed = true;
        ChoiceMenu.Show(GameText.Get(title), new[]
        {
            GameText.Get(tagEverythingOption), GameText.Get(useTheMapOption)
        }, OnChoice);
    }

    private void OnChoice(int index)
    {
        // Only index 0, tag everything, removes the bundle. Any other index leaves it.
        if (index != 0) return;  //use the map: the bundle stays
        GameProgress.TagsPlaced = true;
        gameObject.SetActive(false);
    }
}
