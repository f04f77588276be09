/*
 * Declares three enums for command types, function types and XML document element names. None of
 * them sets explicit values, so each member's value is its position in the declaration, counting
 * from zero.
 */
namespace MelveDex.Plugin.Ixdara.Point.Standard
{
	enum CommandTypes
	{
		CANCEL,									//0
		REGISTER,								//1
		REGISTER_ENCRYPTION,
		UNREGISTER,
		UNREGISTERALL,
		TEST_MAC,
		START,
		FINISH,
		CAPTURE,
		AUTH,
		CREDIT,
		VOID,
		ADD,
		BALANCE,
		LAST_TRAN,
		BCCONFIG,
		BARCODESYNC_STOP,
		SCAN,
		GET_PARM,
		TRANSEARCH,
		STATUS,
		REMOVE,
		REMOVEALL,
		SHOW,
		OVERRIDE,
		VERSION,
		SIGNATURE,
		ACTIVATE,
		ADD_VALUE,
		GIFT_CLOSE,
		DEACTIVATE,
		GET_CARD_DATA,
		DAYSUMMARY,
		PRESETTLEMENT
	}

	enum FunctionTypes
	{
		SECONDARYPORT,
		SECURITY,						//1
		SESSION,
		PAYMENT,
		LINE_ITEM,
		REPORT,
		BARCODE,
		DEVICE
	}

	/// <summary>
	/// The trailing comments record each member's ordinal. They stay correct only while no member
	/// is inserted, removed or reordered, since any such change shifts the value of every later
	/// member.
	/// </summary>
	enum XDocumentElements
	{
		TRANSACTION,    //0    
		FUNCTION_TYPE,  //1    
		COMMAND,        //2  
		MAC,            //3  
		MAC_LABEL,      //4  
		RUNNING_SUB_TOTAL,   //5 
		RUNNING_TRANS_AMOUNT, //6 
		RUNNING_TAX_AMOUNT,  //7 
		LINE_ITEMS,  //8 
		MERCHANDISE,     //9 
		UNIT_PRICE, //10 
		DESCRIPTION, //11 
		LINE_ITEM_ID, //12 
		EXTENDED_PRICE, //13 
		QUANTITY, //14
		OFFER,		//15
		TYPE,		//16
		OFFER_AMOUNT,	//17
		OFFER_LINE_ITEM,	//18
		RESPONSE,	//19
		RESPONSE_TEXT,	//20
		RESULT,		//21
		RESULT_CODE,	//22
		TERMINATION_STATUS,	//23
		COUNTER	//24
	}
}
