/*
 * A computer-driven car that replays a fixed list of arrow inputs. InitInputs turns directions
 * into ArrowContainer instances, and StartMoving rewinds to the first one. Each call to
 * ChangeDirection consumes the next input: it sets velocity along the arrow, scaled by speed and
 * boost. It also rotates the car, and the rotation is shorter when the next grid cell is a wall or
 * obstacle. In competition and bonus races, the base class can ask the car to hold the input as
 * queued instead of turning at once. Once the list is exhausted, the car stops.
 */
using UnityEngine;
using System.Collections.Generic;

public class AICarController : BaseCarController {
    
	private List<ArrowContainer> _inputs; // Note: We only use ArrowContainer as a good default class in "C#" 2D tuple of Vector2 + float
    private int inputIndex;
    public Vector3 toGoPosition;

    public GameObject _inputContainers;

    public override void Spawn ()
    {
        base.Spawn ();
        // In a normal competition race, the car sits half a unit left and half a unit up (facing
        // 270 degrees) or down (any other angle) from its spawn point.
        if (gameManager._competitionMode == true && gameManager._currentLevel.isBonusRace == false)
        {
            if (transform.eulerAngles.z == 270f)
                transform.position = new Vector2(transform.position.x - 0.5f, transform.position.y + 0.5f);
            else
                transform.position = new Vector2(transform.position.x - 0.5f, transform.position.y - 0.5f);
        }
        else if(gameManager._currentLevel.isBonusRace == true)
        {
            // Bonus races use a fixed speed and spawn the car away from its target. toGoPosition
            // holds the same offset spot a normal race would use, while the car starts 10 units
            // above it or 17 units further left.
            VELOCITY_FACTOR = 3.25f;
            if (transform.eulerAngles.z == 270f)
            {
                toGoPosition = new Vector2(transform.position.x - 0.5f, transform.position.y + 0.5f);
                transform.position = new Vector2(transform.position.x - 0.5f, transform.position.y + 10f);
            }
            else
            {
                toGoPosition = new Vector2(transform.position.x - 0.5f, transform.position.y - 0.5f);
                transform.position = new Vector2(transform.position.x - 17.5f, transform.position.y - 0.5f);
            }
        }
    }

    /// <summary>
    /// Replaces the input list and creates one container per direction under _inputContainers. Each
    /// one stores a unit vector and a sprite angle: Up 0, Left 90, Down 180, Right 270.
    /// </summary>
    public void InitInputs(List<ArrowDirection> arrowsList)
    {
        _inputs = new List<ArrowContainer>();
        foreach(ArrowDirection d in arrowsList)
        {
            var inputPrefab = Instantiate(gameManager.ArrowContainerPrefab, new Vector3(0, 0, 0), Quaternion.identity, _inputContainers.transform);
            var inputContainer = inputPrefab.GetComponent<ArrowContainer>();
            switch (d)
            {
                case ArrowDirection.Up:
                    inputContainer.arrowDirection = Vector2.up;
                    inputContainer.arrowRotation = 0;
                    break;
                case ArrowDirection.Left:
                    inputContainer.arrowDirection = Vector2.left;
                    inputContainer.arrowRotation = 90;
                    break;
                case ArrowDirection.Down:
                    inputContainer.arrowDirection = Vector2.down;
                    inputContainer.arrowRotation = 180;
                    break;
                case ArrowDirection.Right:
                    inputContainer.arrowDirection = Vector2.right;
                    inputContainer.arrowRotation = 270;
                    break;
            }
            _inputs.Add(inputContainer);
        }
    }

    public override void ChangeDirection(TrackGameTile collidedTile)
    {
        // inputIndex only grows here and is reset in StartMoving, so every input is used once per
        // run.
        if (inputIndex < _inputs.Count)
        {

            // We choose the next available input
            var nextInput = _inputs[inputIndex];
            inputIndex++;
            // Action!
            if (gameManager._competitionMode == true || gameManager._currentLevel.isBonusRace == true)
            {
                // The index is already advanced, so a queued input is stored for later and will
                // not be picked again. The velocity stays unchanged until the base class handles
                // the wait.
                if (ShouldWaitToTurn(nextInput.GetComponent<ArrowContainer>().arrowDirection))
                {
                    isWaitingToTurn = true;
                    queuedInput = nextInput;
                    return;
                }
            }

            // For example, a Right arrow with VELOCITY_FACTOR 3.25 and boost 2 gives velocity
            // (6.5, 0).
            _physicBody.velocity = nextInput.arrowDirection * VELOCITY_FACTOR * currentBoostFactor;


            // All those ugly hacks.. ._.
            Vector2 nextGridPosition = new Vector2(nextInput.arrowDirection.x + collidedTile.gridInfos.position.x, nextInput.arrowDirection.y * -1 + collidedTile.gridInfos.position.y);
            // nextGridPosition is the cell one step along the arrow. Its y is negated because grid
            // rows grow downward while Vector2.up is +y. From tile (3,5), an Up arrow gives (3,4).
            GameObject nextGridElement = gameManager._currentLevel._allTiles[(int)nextGridPosition.x, (int)nextGridPosition.y];

          
            // When the next cell is a wall or an obstacle tile, the car turns only 45 degrees past
            // the arrow angle, over a fixed second.
            if (nextGridElement.GetComponent<TrackGameWall>() != null
               || (nextGridElement.GetComponent<TrackGameTile>() != null && nextGridElement.GetComponent<TrackGameTile>().gridInfos.type == TileType.Obstacle))
            {
                // We want the car to also rotate a bit so the player can see its current tile got destroyed
                // (tiles don't rotate on their own)
                iTween.RotateTo(this.gameObject, iTween.Hash("z", nextInput.arrowRotation + 45f, "time", 1f, "easetype", iTween.EaseType.easeOutSine));
            }
            else
            {
                // Rotating the image must be a bit faster than moving :)
                float rotationTime = 1.5f / Mathf.Max(1f, currentBoostFactor);
                // Rotation time shrinks with boost but never exceeds 1.5 s: boost 2 gives 0.75 s,
                // and boost 0.5 is clamped to 1.5 s.
                iTween.RotateTo(this.gameObject, iTween.Hash("z", nextInput.arrowRotation + 90f, "time", rotationTime));
            }

        }
        else
        {
            // Stop smoothly
            _physicBody.velocity = new Vector3(0, 0, 0);
            // There are no inputs left, so the velocity is zeroed at once.
            SoundManager.Instance.PlaySound(breakSound);
        }

    }

    public override void StartMoving()
    {
        base.StartMoving();
        // The index resets after base.StartMoving, so each run replays the list from its first
        // input.
        inputIndex = 0;
    }

}
