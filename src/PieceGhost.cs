/*
 * Placement preview that is tinted translucent green each frame when IsValidBuildLocation allows
 * building there, and red otherwise. A child named "Attachment" is optional, and when present it
 * is tinted the same.
 */
using UnityEngine;

public class PieceGhost : MonoBehaviour {

    public bool isAttachement;

    public int width = 1;
    public int height = 1;
    SpriteRenderer spriteRenderer;
    SpriteRenderer attachmentSpriteRenderer;

    public Tuple<int, int> piecePosition {
        get { return new Tuple<int, int>((int)(this.transform.position.x / (GameSpace.PIECESIZE * GameSpace.GRID_SIZE)), (int)(this.transform.position.y / (GameSpace.PIECESIZE * GameSpace.GRID_SIZE))); }
    }

    void Awake() {
        spriteRenderer = GetComponent<SpriteRenderer>();
        Transform attachTrans = this.transform.Find("Attachment");
        if (attachTrans != null) {
            attachmentSpriteRenderer = attachTrans.GetComponent<SpriteRenderer>();
        }
    }

    // Update is called once per frame
    void Update() {
        Color renderColor;
        if (IsValidBuildLocation()) {
            renderColor = new Color(.5f, 1f, .5f, 0.5f);
        } else {
            renderColor = new Color(1, 0f, 0f, 0.5f);
        }
        spriteRenderer.color = renderColor;
        if (attachmentSpriteRenderer != null) {
            attachmentSpriteRenderer.color = renderColor;
        }
    }

    /// <summary>
    /// Any footprint cell outside the piece grid rejects the placement. A piece ghost needs every
    /// cell empty. An attachment ghost is decided at the first occupied cell, valid only if that
    /// piece has no attachment yet, and is invalid when every cell is empty.
    /// </summary>
    public bool IsValidBuildLocation() {
        int halfWidth = width / 2;
        int halfHeight = height / 2;
        Tuple<int, int> pos = piecePosition;
        //In cases of even numbered wdith or height, this creates a bias towards the top left
        for (int y = pos.Item2 - halfHeight; y < (pos.Item2) - halfHeight + height; y++) {
            for (int x = pos.Item1 - halfWidth; x < (pos.Item1) - halfWidth + width; x++) {
                if (x < 0 || y < 0 || x >= GameSpace.PIECE_GRIDWIDTH || y >= GameSpace.PIECE_GRIDHEIGHT) {
                    return false;
                }
                Piece p = GameSpace.instance.pieceGrid[x + y * GameSpace.PIECE_GRIDWIDTH];
                if (isAttachement) {
                    if (p != null) {
                        if (p.attachment != null) {
                            return false;
                        } else {
                            return true;
                        }
                    }
                } else if (p != null) {
                    return false;
                }

            }
        }
        if(isAttachement) {
            return false;
        }
        return true;
    }
}
