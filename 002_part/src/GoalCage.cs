using UnityEngine;

public class GoalCage : MonoBehaviour
{

    private GoalBar m_bar;
    private GoalPost m_postN;
    private GoalPost m_postS;
    public Game m_game;


    // Start is called before the first frame update
    void Start()
    {
        float postw = 0.23f;


        GoalBar gb = Assets.Get<GoalBar>("Goal Bar");
        GoalPost gp = Assets.Get<GoalPost>("Goal Post");

        // The second argument parents the copy to the prefab's own transform, so it is re-parented
        // right after, keeping its local placement, which puts it at the cage's origin.
        m_bar = Instantiate(gb, gb.transform);
        m_bar.transform.SetParent(transform, false);
        m_postN = Instantiate(gp, gp.transform);
        m_postN.transform.SetParent(transform, false);
        m_postS = Instantiate(gp, gp.transform);
        m_postS.transform.SetParent(transform, false);

        // Posts sit half a goal width either side of the cage origin along Z.
        m_postN.transform.position += new Vector3(0f, 0f, m_game.GOAL_WIDTH / 2f);
        m_postS.transform.position += new Vector3(0f, 0f, -m_game.GOAL_WIDTH / 2f);
        m_bar.transform.position += new Vector3(0f, m_game.GOAL_HEIGHT, 0f);

        m_postN.transform.localScale = new Vector3(0.15f, m_game.GOAL_HEIGHT, postw);
        m_postS.transform.localScale = new Vector3(0.15f, m_game.GOAL_HEIGHT, postw);
        // Scaled to half the goal width, which assumes the bar mesh is two units long on that
        // axis.
        m_bar.transform.localScale = new Vector3(0.15f, m_game.GOAL_WIDTH / 2f, postw);
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
