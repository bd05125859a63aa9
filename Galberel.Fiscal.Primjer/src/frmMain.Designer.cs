namespace Galberel.Fiscal.Primjer
{
    partial class frmMain
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnTestServer = new System.Windows.Forms.Button();
            this.btnStatusUredjaja = new System.Windows.Forms.Button();
            this.btnUnosArtikala = new System.Windows.Forms.Button();
            this.btnArtikliGrupno = new System.Windows.Forms.Button();
            this.btnCitajSveArtikle = new System.Windows.Forms.Button();
            this.btnUcitajSveKupce = new System.Windows.Forms.Button();
            this.btnUnesiKupca = new System.Windows.Forms.Button();
            this.btnFiskalniRacun = new System.Windows.Forms.Button();
            this.btnFiskalniRacunStavkaPoStavka = new System.Windows.Forms.Button();
            this.btnReklamiraniRacun = new System.Windows.Forms.Button();
            this.btnDnevniIzvjestaj = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnTestServer
            // 
            this.btnTestServer.Location = new System.Drawing.Point(26, 31);
            this.btnTestServer.Name = "btnTestServer";
            this.btnTestServer.Size = new System.Drawing.Size(139, 43);
            this.btnTestServer.TabIndex = 0;
            this.btnTestServer.Text = "Testiranje servera";
            this.btnTestServer.UseVisualStyleBackColor = true;
            this.btnTestServer.Click += new System.EventHandler(this.btnTestServer_Click);
            // 
            // btnStatusUredjaja
            // 
            this.btnStatusUredjaja.Location = new System.Drawing.Point(195, 31);
            this.btnStatusUredjaja.Name = "btnStatusUredjaja";
            this.btnStatusUredjaja.Size = new System.Drawing.Size(139, 43);
            this.btnStatusUredjaja.TabIndex = 1;
            this.btnStatusUredjaja.Text = "Provjera statusa fiskalnog uređaja";
            this.btnStatusUredjaja.UseVisualStyleBackColor = true;
            this.btnStatusUredjaja.Click += new System.EventHandler(this.btnStatusUredjaja_Click);
            // 
            // btnUnosArtikala
            // 
            this.btnUnosArtikala.Location = new System.Drawing.Point(26, 105);
            this.btnUnosArtikala.Name = "btnUnosArtikala";
            this.btnUnosArtikala.Size = new System.Drawing.Size(139, 43);
            this.btnUnosArtikala.TabIndex = 2;
            this.btnUnosArtikala.Text = "Unos artikala - jedan po jedan";
            this.btnUnosArtikala.UseVisualStyleBackColor = true;
            this.btnUnosArtikala.Click += new System.EventHandler(this.btnUnosArtikala_Click);
            // 
            // btnArtikliGrupno
            // 
            this.btnArtikliGrupno.Location = new System.Drawing.Point(195, 105);
            this.btnArtikliGrupno.Name = "btnArtikliGrupno";
            this.btnArtikliGrupno.Size = new System.Drawing.Size(139, 43);
            this.btnArtikliGrupno.TabIndex = 3;
            this.btnArtikliGrupno.Text = "Unos artikala - grupno";
            this.btnArtikliGrupno.UseVisualStyleBackColor = true;
            this.btnArtikliGrupno.Click += new System.EventHandler(this.btnArtikliGrupno_Click);
            // 
            // btnCitajSveArtikle
            // 
            this.btnCitajSveArtikle.Location = new System.Drawing.Point(363, 105);
            this.btnCitajSveArtikle.Name = "btnCitajSveArtikle";
            this.btnCitajSveArtikle.Size = new System.Drawing.Size(139, 43);
            this.btnCitajSveArtikle.TabIndex = 4;
            this.btnCitajSveArtikle.Text = "Čitanje svih artikala iz printera";
            this.btnCitajSveArtikle.UseVisualStyleBackColor = true;
            this.btnCitajSveArtikle.Click += new System.EventHandler(this.btnCitajSveArtikle_Click);
            // 
            // btnUcitajSveKupce
            // 
            this.btnUcitajSveKupce.Location = new System.Drawing.Point(363, 183);
            this.btnUcitajSveKupce.Name = "btnUcitajSveKupce";
            this.btnUcitajSveKupce.Size = new System.Drawing.Size(139, 43);
            this.btnUcitajSveKupce.TabIndex = 5;
            this.btnUcitajSveKupce.Text = "Čitanje svih kupaca iz printera";
            this.btnUcitajSveKupce.UseVisualStyleBackColor = true;
            this.btnUcitajSveKupce.Click += new System.EventHandler(this.btnUcitajSveKupce_Click);
            // 
            // btnUnesiKupca
            // 
            this.btnUnesiKupca.Location = new System.Drawing.Point(26, 183);
            this.btnUnesiKupca.Name = "btnUnesiKupca";
            this.btnUnesiKupca.Size = new System.Drawing.Size(139, 43);
            this.btnUnesiKupca.TabIndex = 6;
            this.btnUnesiKupca.Text = "Unos svih kupaca u printer";
            this.btnUnesiKupca.UseVisualStyleBackColor = true;
            this.btnUnesiKupca.Click += new System.EventHandler(this.btnUnesiKupca_Click);
            // 
            // btnFiskalniRacun
            // 
            this.btnFiskalniRacun.Location = new System.Drawing.Point(26, 259);
            this.btnFiskalniRacun.Name = "btnFiskalniRacun";
            this.btnFiskalniRacun.Size = new System.Drawing.Size(139, 43);
            this.btnFiskalniRacun.TabIndex = 7;
            this.btnFiskalniRacun.Text = "Unos fiskalnog računa - grupno";
            this.btnFiskalniRacun.UseVisualStyleBackColor = true;
            this.btnFiskalniRacun.Click += new System.EventHandler(this.btnFiskalniRacun_Click);
            // 
            // btnFiskalniRacunStavkaPoStavka
            // 
            this.btnFiskalniRacunStavkaPoStavka.Location = new System.Drawing.Point(195, 259);
            this.btnFiskalniRacunStavkaPoStavka.Name = "btnFiskalniRacunStavkaPoStavka";
            this.btnFiskalniRacunStavkaPoStavka.Size = new System.Drawing.Size(139, 43);
            this.btnFiskalniRacunStavkaPoStavka.TabIndex = 8;
            this.btnFiskalniRacunStavkaPoStavka.Text = "Unos fiskalnog računa - stavka po stavka";
            this.btnFiskalniRacunStavkaPoStavka.UseVisualStyleBackColor = true;
            this.btnFiskalniRacunStavkaPoStavka.Click += new System.EventHandler(this.btnFiskalniRacunStavkaPoStavka_Click);
            // 
            // btnReklamiraniRacun
            // 
            this.btnReklamiraniRacun.Location = new System.Drawing.Point(363, 259);
            this.btnReklamiraniRacun.Name = "btnReklamiraniRacun";
            this.btnReklamiraniRacun.Size = new System.Drawing.Size(139, 43);
            this.btnReklamiraniRacun.TabIndex = 9;
            this.btnReklamiraniRacun.Text = "Unos reklamiranog računa";
            this.btnReklamiraniRacun.UseVisualStyleBackColor = true;
            this.btnReklamiraniRacun.Click += new System.EventHandler(this.btnReklamiraniRacun_Click);
            // 
            // btnDnevniIzvjestaj
            // 
            this.btnDnevniIzvjestaj.Location = new System.Drawing.Point(26, 333);
            this.btnDnevniIzvjestaj.Name = "btnDnevniIzvjestaj";
            this.btnDnevniIzvjestaj.Size = new System.Drawing.Size(139, 43);
            this.btnDnevniIzvjestaj.TabIndex = 10;
            this.btnDnevniIzvjestaj.Text = "Štampati dnevni izvještaj";
            this.btnDnevniIzvjestaj.UseVisualStyleBackColor = true;
            this.btnDnevniIzvjestaj.Click += new System.EventHandler(this.btnDnevniIzvjestaj_Click);
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(705, 388);
            this.Controls.Add(this.btnDnevniIzvjestaj);
            this.Controls.Add(this.btnReklamiraniRacun);
            this.Controls.Add(this.btnFiskalniRacunStavkaPoStavka);
            this.Controls.Add(this.btnFiskalniRacun);
            this.Controls.Add(this.btnUnesiKupca);
            this.Controls.Add(this.btnUcitajSveKupce);
            this.Controls.Add(this.btnCitajSveArtikle);
            this.Controls.Add(this.btnArtikliGrupno);
            this.Controls.Add(this.btnUnosArtikala);
            this.Controls.Add(this.btnStatusUredjaja);
            this.Controls.Add(this.btnTestServer);
            this.Name = "frmMain";
            this.Text = "Form1";
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button btnTestServer;
        private System.Windows.Forms.Button btnStatusUredjaja;
        private System.Windows.Forms.Button btnUnosArtikala;
        private System.Windows.Forms.Button btnArtikliGrupno;
        private System.Windows.Forms.Button btnCitajSveArtikle;
        private System.Windows.Forms.Button btnUcitajSveKupce;
        private System.Windows.Forms.Button btnUnesiKupca;
        private System.Windows.Forms.Button btnFiskalniRacun;
        private System.Windows.Forms.Button btnFiskalniRacunStavkaPoStavka;
        private System.Windows.Forms.Button btnReklamiraniRacun;
        private System.Windows.Forms.Button btnDnevniIzvjestaj;
    }
}
