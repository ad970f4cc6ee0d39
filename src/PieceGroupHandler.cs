/*
 * Keeps a group of connected pieces that move and rotate as one unit and snap into place together.
 * SetData records the group's grid cell, board size and rotation. It also records the current
 * local position as putPos, the target IsPutPos tests against. Each ConnectPiece widens the
 * group's cell bounds and re-lays every child around the new centre. It then shifts the group, and
 * putPos, so the first child does not jump on screen. Rotation steps by 90 degrees through tweens,
 * which block further turns until they finish. InstantSave packs position, rotation, member
 * indices and side patterns into a PieceGroupInfo.
 */
using System;
using System.Collections.Generic;
using PriveLio;
using PriveLio.Diagnostics;
using Data;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class PieceGroupHandler : MonoBehaviour, IHandlerBase, IWidget
{

	/// <summary>
	/// Member pieces in join order; LocateConnectPiece uses element 0 as the anchor that must keep
	/// its screen position.
	/// </summary>
	public List<PieceHandler> connectedPieces = new List<PieceHandler>();

	public int EulerZ;

	private int index;
	public int Index { get { return index; } }

	public bool IsHasEdgePiece { get; set; }

	private int boardSize;

    public int minX;
    public int minY;
    public int maxX;
    public int maxY;

	/// <summary>
	/// The group's local position where it lies correctly; LocateConnectPiece moves it along with
	/// the group as the layout centre changes.
	/// </summary>
	private Vector3 putPos;
	
	private float space = 9.28125f;

    public bool IsCorrect { get; set; }

	/// <summary>
	/// The bounds start as the group's own cell. For example, index 23 on a board of size 10 gives
	/// column 3, row 2.
	/// </summary>
	public void SetData(int _index, int _boardSize, int _eulerZ)
    {
        this.index = _index;
        this.boardSize = _boardSize;
        this.EulerZ = _eulerZ;
		IsHasEdgePiece = false;

        this.putPos = transform.localPosition;

	    IsCorrect = false;

		minX = index % boardSize;
		maxX = index % boardSize;
		minY = index / boardSize;
		maxY = index / boardSize;

        DoDataExchange();

		this.gameObject.name = "PG" + this.index;
    }

    public void DoDataExchange()
    {
        
    }

    /// <summary>
    /// The piece is added to the list before layout, so LocateConnectPiece includes it in the
    /// bounds and repositioning.
    /// </summary>
    public void ConnectPiece(PieceHandler connectPiece)
    {
        connectedPieces.Add(connectPiece);
        LocateConnectPiece(connectPiece);

        if (connectPiece.IsEdge)
        {
            IsHasEdgePiece = true;
        }
    }

    public void RotateWithoutAnimation()
    {
        transform.localRotation = Quaternion.Euler(0, 0, EulerZ);
    }

    /// <summary>
    /// Each call turns EulerZ from 0 to 270, 270 to 180, 180 to 90, and 90 back to 0; any other
    /// value resets to 0. Calls are ignored while a transform tween runs or once the group is
    /// placed.
    /// </summary>
    public void RotatePieceGroup(Action callback)
    {
	    if (HOTween.IsTweening(this.transform) || IsCorrect)
	    {
			return;
	    }
	    switch (EulerZ)
	    {
		    case 0:
			    EulerZ = 270;
			    break;
		    case 90:
				EulerZ = 0;
			    break;
		    case 180:
				EulerZ = 90;
			    break;
            case 270:
				EulerZ = 180;
			    break;
            default:
				EulerZ = 0;
			    break;
	    }
		
		DoRotatePiece(callback);
    }



	/// <summary>
	/// Only an unrotated group can snap. The tolerance is the cell spacing space/boardSize*2 times
	/// a clearance that grows with board size. For boardSize 10, 1.85625*0.65 is about 1.207 local
	/// units.
	/// </summary>
	public bool IsPutPos()
	{
		
		if (EulerZ > 0)
		{
			return false;
		}
		
		var clearance = 0.2f;
		if (boardSize == 20)
		{
			clearance = 0.8f;
		}
		else if (boardSize == 16)
		{
			clearance = 0.75f;
		}
		else if (boardSize == 13)
		{
			clearance = 0.7f;
		}
		else if (boardSize == 10)
		{
			clearance = 0.65f;
		}
		else if (boardSize == 8)
		{
			clearance = 0.6f;
		}
		else if (boardSize == 6)
		{
			clearance = 0.55f;
		}
		else
		{
			clearance = 0.5f;
		}

        //capture PieceGroup's z position before putpos checking
	    putPos.z = this.transform.localPosition.z;
        //is puzzle putpos?
		var distance = Vector3.Distance (putPos, this.transform.localPosition);

		// The z values were made equal just above, so only x and y distance decides the snap.
		if (distance < (space / boardSize * 2f * clearance))
		{
		    // IsCorrect blocks later rotation. Disabling every member's collider stops the placed
		    // pieces from being picked again.
		    IsCorrect = true;

		    foreach (var piece in connectedPieces)
		    {
		        piece.IsSetPutPos = true;
		    }

		    foreach (var piece in connectedPieces)
		    {
				//edge piece's collider size is biger than origin size(to get click), so disable collider
				piece.pieceCollider.enabled = false;
		    }

		    // z stays at -0.001 while the pulse plays; DoTween's completion callback puts putPos
		    // back to z = 0.
		    putPos.z = -0.001f;

			transform.localPosition = putPos;
			DoTween (true);

			return true;
		}

		return false;
	}
    
	/// <summary>
	/// Finishing any running tween first makes s the resting scale, not a mid-pulse one. The
	/// sequence grows to 1.15x over 0.2 s, then returns over the next 0.2 s.
	/// </summary>
	public void DoTween(bool isSetZPosition)
    {
		HOTween.Complete (this.transform);
		var s = this.transform.localScale;
		var sp = new SequenceParms ().Id (this.name);
        if (isSetZPosition)
        {
	        sp.OnComplete (() =>
	        {		        
				this.putPos.z = 0;		        
				this.transform.localPosition = this.putPos;
	        });
	        
        }
		var seq = new Sequence (sp);
	    seq.Append (HOTween.To (this.transform, 0.2f, "localScale", s*1.15f));
	    seq.Insert (0.2f, HOTween.To (this.transform, 0.2f, "localScale", s*1f));
	    seq.Play ();
	}

	/// <summary>
	/// Ends any current tween, then glides to pos over one second, easing out.
	/// </summary>
	public void MoveTo(Vector3 pos)
	{
		HOTween.Complete (this.transform);

		HOTween.To(this.transform, 1f, new TweenParms().Prop("localPosition", pos).Ease(EaseType.EaseOutQuad));
	}

	/// <summary>
	/// EulerZ must already hold the target angle; the callback runs only if the tween completes,
	/// and a null callback is skipped.
	/// </summary>
	public void DoRotatePiece(Action callback)
    {
		HOTween.Complete (this.transform);
		HOTween.To(this.gameObject.transform, 0.2f, new TweenParms().Prop("localRotation", new Vector3(0, 0, EulerZ)).OnComplete(()=> {
            if (callback != null)
                callback();
		}));
    }


	/// <summary>
	/// The first child's position is read before and after the re-layout. The group then moves by
	/// minus that change, rotated by EulerZ, so the first child keeps its parent-space position.
	/// Any EulerZ other than 0, 90 or 180 takes the 270 branch.
	/// </summary>
	private void LocateConnectPiece(PieceHandler connectPiece)
	{
		var index = connectPiece.Index;

		var px = index % boardSize;
		var py = index / boardSize;

		if (minX > px)
		{
			minX = px;
		}

		if (maxX < px)
		{
			maxX = px;
		}

		if (minY > py)
		{
			minY = py;
		}

		if (maxY < py)
		{
			maxY = py;
		}

		// The centre can be a half cell. For example, with columns 3 and 4, centerX is 3.5.
		var centerX = (maxX - minX) / 2f + minX;
		var centerY = (maxY - minY) / 2f + minY;

		var temp = connectedPieces[0].gameObject.transform.localPosition;

		foreach (var piece in connectedPieces)
		{
			var pppx = piece.Index % boardSize;
			var pppy = piece.Index / boardSize;
			// Rows grow downward, while local y grows upward, hence centerY - pppy.
			piece.gameObject.transform.localPosition = new Vector3((pppx - centerX)*(space/boardSize*2f), (centerY - pppy)*(space/boardSize*2f));
		}



		var temp2 = connectedPieces[0].gameObject.transform.localPosition;
		var temp3 = this.transform.localPosition;

		// putPos is the unrotated target, so it takes the unrotated change. For example, adding
		// cell (4,2) to a group at (3,2) moves the first child half a cell left, so putPos moves
		// half a cell right.
		putPos -= temp2 - temp;

		if (EulerZ == 0)
		{
			transform.localPosition = new Vector3(temp3.x - (temp2.x - temp.x), temp3.y - (temp2.y - temp.y), temp3.z);
		}
		else if (EulerZ == 90)
		{
			//temp3 - (temp2-temp)
			transform.localPosition = new Vector3(temp3.x + (temp2.y - temp.y), temp3.y - (temp2.x - temp.x), temp3.z);
		}
		else if (EulerZ == 180)
		{
			transform.localPosition = new Vector3(temp3.x + (temp2.x - temp.x), temp3.y + (temp2.y - temp.y), temp3.z);
		}
		else
		{
			//temp3 - (temp2-temp)
			transform.localPosition = new Vector3(temp3.x - (temp2.y - temp.y), temp3.y + (temp2.x - temp.x), temp3.z);
		}
	}

	/// <summary>
	/// Repeats the child layout from the current bounds without moving the group or putPos.
	/// </summary>
	public void SetLocatePiece()
	{
		var centerX = (maxX - minX) / 2f + minX;
		var centerY = (maxY - minY) / 2f + minY;


		foreach (var piece in connectedPieces)
		{
			var pppx = piece.Index % boardSize;
			var pppy = piece.Index / boardSize;
			piece.gameObject.transform.localPosition = new Vector3((pppx - centerX)*(space/boardSize*2f), (centerY - pppy)*(space/boardSize*2f));
		}		
	}

	public PieceGroupInfo InstantSave()
	{
		return new PieceGroupInfo
		{
			posX = FloatToShort(transform.localPosition.x),
			posY = FloatToShort(transform.localPosition.y),
			eulerZ = EulerZIntToByte(EulerZ), 
			connectedIndices = GetConnectedIndices(connectedPieces),
			patterns = GetPiecePatterns(connectedPieces)
		};
	}

	/// <summary>
	/// Keeps three decimals; for example, 1.2346 becomes 1235. Convert.ToInt16 throws
	/// OverflowException for values beyond about ±32.767.
	/// </summary>
	private short FloatToShort(float f)
	{
		return Convert.ToInt16(Mathf.Round(f * 1000));
	}

	/// <summary>
	/// Stores quarter turns 0..3; any other angle is saved as 0, and EulerZByteToInt reverses the
	/// mapping.
	/// </summary>
	private byte EulerZIntToByte(int eulerZ)
	{
		switch (eulerZ)
		{
			case 0:
				return 0;
			case 90:
				return 1;
			case 180:
				return 2;
			case 270:
				return 3;
			default:
				return 0;
		}
	}

	public static int EulerZByteToInt(byte eulerZ)
	{
		switch (eulerZ)
		{
			case 0:
				return 0;
			case 1:
				return 90;
			case 2:
				return 180;
			case 3:
				return 270;
			default:
				return 0;
		}
	}
	
	private short[] GetConnectedIndices(List<PieceHandler> connectedPieces)
	{
		var indices = new short[connectedPieces.Count];
		var i = 0;
		
		foreach(var piece in connectedPieces)
		{
			indices[i] = Convert.ToInt16(piece.Index);	
			i++;
		}
		
		return indices;
	}
	
	private short[] GetPiecePatterns(List<PieceHandler> connectedPieces)
	{
		var patterns = new short[connectedPieces.Count];
		var i = 0;
		
		foreach(var piece in connectedPieces)
		{
			patterns[i] = PatternStringToShort(piece);
			i++;
		}
		
		return patterns;
	}
	
	/// <summary>
	/// Packs the sides as decimal digits in up, right, down, left order. For example, "MFPF" gives
	/// 1*1000 + 2*100 + 0*10 + 2 = 1202; the largest value, 2222, fits in a short.
	/// </summary>
	private short PatternStringToShort(PieceHandler piece)
	{
		return Convert.ToInt16(GetPatternIndex(piece.Up) * 1000 
		+ GetPatternIndex(piece.Right) * 100
		+ GetPatternIndex(piece.Down) * 10
		+ GetPatternIndex(piece.Left));
	}
	
	/// <summary>
	/// Any string other than "M" or "F", including "P", maps to 0.
	/// </summary>
	private short GetPatternIndex(string pattern)
	{
		short index = 0;
		
		if(pattern == "P")
		{
			index = 0;
		}
		else if (pattern == "M")
		{
			index = 1;
		}
		else if (pattern == "F")
		{
			index = 2;			
		}
		
		return index;
	}
	
	
}
