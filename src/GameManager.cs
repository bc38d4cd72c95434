using UnityEngine;

public class GameManager : MonoBehaviour
{
    public static GameManager instance;

    // Spare lives: the game ends once they fall under zero.
    public int lives = 3;
    public int points;

    void Awake()
    {
        instance = this;
    }

    public void AddPoints(int value)
    {
        points += value;
    }

    public void LoseLife()
    {
        lives--;
    }
}
