/*
 * Popup that writes an attack count and a reward into its texts, displays itself, and closes
 * without fading.
 */
using UnityEngine;

internal class GuildQuestMapDestroyedPopupBehavior : GenericPopupBehaviour {
    [SerializeField] private SpriteText m_attacks;
    [SerializeField] private SpriteText m_reward;

    public void Init(int attacks, int reward) {
        m_attacks.Text = attacks.ToString();
        m_reward.Text = reward.ToString();
        Display();
    }

    public override void Close() {
        CloseWithoutFading();
    }
}
