/*
 * Fills one profile-image category. It sets the title, binds one pooled PIButtonPrefab per item,
 * hides pooled buttons left over, and forces the scroll content to rebuild its layout. The pool
 * only ever grows, so later calls with shorter lists reuse and hide buttons rather than destroying
 * them.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PICategoryPrefab : MonoBehaviour
{
    [HideInInspector] public ProfileImageListClass profileImageList;

    [SerializeField] private TMP_Text piCategoryName;
    [SerializeField] private PIButtonPrefab piButtonPrefab;
    [SerializeField] private ScrollRect piContent;
    [SerializeField] private List<PIButtonPrefab> createdPIButtonObjPool = new List<PIButtonPrefab>();

    public void CreateProfileImageButtons()
    {
        piCategoryName.text = profileImageList.name.ToString();
        // Create new buttons and set up their values/actions
        for (int i = 0; i < profileImageList.items.Count; i++)
        {
            PIButtonPrefab btn;
            // A new button is created under the scroll content only when the pool is shorter than
            // the list. For example, with 3 pooled and 5 items, buttons 3 and 4 are created.
            if (i >= createdPIButtonObjPool.Count)
            {
                btn = Instantiate(piButtonPrefab, piContent.content);
                createdPIButtonObjPool.Add(btn); // add to pool
            }

            btn = createdPIButtonObjPool[i];
            btn.piData = profileImageList.items[i];
            btn.SetPIButtonValue();
            btn.gameObject.SetActive(true);
        }

        // Hide any unused buttons from previous usage (optional but safe)
        for (int i = profileImageList.items.Count; i < createdPIButtonObjPool.Count; i++)
        {
            // For example, with 5 pooled and 2 items, buttons 2 to 4 are hidden.
            createdPIButtonObjPool[i].gameObject.SetActive(false);
        }

        // The rebuild runs after the activation changes so that the layout reflects the new count
        // of visible buttons.
        ScreenManager.Instance.SetContent_ForceRebuild(piContent.content);
    }
}
